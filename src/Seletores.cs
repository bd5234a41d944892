/*
 * Adds extra option rows to the settings grid. It clones the grid row holding the page's font-size
 * popup, then retitles the copy and fills it with items from the caller. Each row is registered
 * under the grid's instance id plus its name. Calling Criar again for the same grid and name only
 * refreshes items, title and shown value, while a missing row or broken entry is rebuilt. With the
 * popup kept, a click moves to the next item through Alternar; without it, a click steps one item
 * left or right through Passo. The atualizando flag silences the popup handler while Criar sets
 * the value.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using FFG.Common;
using FFG.JIME;

namespace JiMEFerramentas
{
    // Linhas extras nas opções: clona a linha do tamanho de fonte e troca o título e os itens.
    // Com popup, o clique passa à próxima escolha; só com setas, anda uma casa para cada lado.
    internal static class Seletores
    {
        /// <summary>
        /// Keys join the grid's instance id and the row name as text, e.g. id 12345 and "Dado" give
        /// "12345Dado".
        /// </summary>
        static readonly Dictionary<string, Seletor> seletores = new Dictionary<string, Seletor>();

        /// <summary>
        /// Popup is set when SoSetas is false and Alvo when it is true; Itens, Indice and Mudou are
        /// filled only for arrow-only rows.
        /// </summary>
        class Seletor
        {
            public FFG_UIPopupList Popup;       // lista com todas as escolhas (quando não é só setas)
            public UILabel Valor, Titulo;
            public bool SoSetas;                // sem popup: só as setas
            public GameObject Alvo;             // recebe os cliques das setas
            public List<string> Itens;
            public int Indice;
            public Action<int> Mudou;           // aplica a escolha
        }

        /// <summary>
        /// Shared by all rows; true only while Criar writes a popup's value.
        /// </summary>
        static bool atualizando;

        // Garante a linha "nome" logo depois de "depoisDe" (ou no fim) e atualiza
        // os itens e o valor exibido
        public static void Criar(UIOptionsPage pagina, UIGrid grade, string nome,
            string titulo, Func<List<string>> itens, Func<int> atual, Action<int> mudou,
            string depoisDe, bool soSetas = false)
        {
            // Both template fields are private and read by name; if either is missing, no row is
            // made.
            FFG_UIPopupList modelo = Traverse.Create(pagina).Field("PopupFontSize").GetValue<FFG_UIPopupList>();
            UILabel modeloLabel = Traverse.Create(pagina).Field("LabelSelectedFontSize").GetValue<UILabel>();
            if (modelo == null || modeloLabel == null) return;
            Transform linhaModelo = LinhaDe(modelo.transform, grade);
            if (linhaModelo == null) return;

            int id = grade.GetInstanceID();
            Transform linha = grade.transform.Find(nome);
            seletores.TryGetValue(id + nome, out Seletor s);
            // Rebuilds when the row is missing, has no entry, or its popup or click target was
            // destroyed; a row without a valid entry is destroyed first.
            if (linha == null || s == null || (s.SoSetas ? s.Alvo == null : s.Popup == null))
            {
                // linha sem registro válido: refaz
                if (linha != null) UnityEngine.Object.Destroy(linha.gameObject);
                // caminhos relativos à linha-modelo, para procurar o mesmo na cópia
                string caminhoPopup = Caminho(linhaModelo, modelo.transform);
                // Paths are relative to the template row so the same children can be found in the
                // copy; an empty path means the row itself.
                string caminhoLabel = Caminho(linhaModelo, modeloLabel.transform);
                if (caminhoPopup == null || caminhoLabel == null) return;

                // The copy is added as the grid's last child and placed after depoisDe later.
                GameObject cópia = UnityEngine.Object.Instantiate(linhaModelo.gameObject, grade.transform);
                cópia.name = nome;
                linha = cópia.transform;
                foreach (UILocalize lo in cópia.GetComponentsInChildren<UILocalize>(true))
                    UnityEngine.Object.Destroy(lo);                         // os rótulos são definidos aqui
                FFG_UIPopupList popup = Achar(linha, caminhoPopup)?.GetComponent<FFG_UIPopupList>();
                UILabel valor = Achar(linha, caminhoLabel)?.GetComponent<UILabel>();
                if (popup == null || valor == null) { UnityEngine.Object.Destroy(cópia); return; }
                UILabel tit = null;
                foreach (UILabel l in cópia.GetComponentsInChildren<UILabel>(true))
                    if (l != valor && (tit == null || l.transform.position.x < tit.transform.position.x))
                        tit = l;                                           // o rótulo mais à esquerda é o título
                if (tit != null) tit.overflowMethod = UILabel.Overflow.ShrinkContent;
                valor.overflowMethod = UILabel.Overflow.ShrinkContent;

                if (soSetas)
                {
                    // Só setas: o popup sai, e clicar à esquerda ou à direita dele (ou nas
                    // setas da linha) anda uma casa
                    GameObject alvo = popup.gameObject;
                    // DestroyImmediate removes the popup component at once but keeps its object as
                    // the click target.
                    UnityEngine.Object.DestroyImmediate(popup);
                    Seletor sn = new Seletor { SoSetas = true, Alvo = alvo, Valor = valor, Titulo = tit, Mudou = mudou };
                    UIEventListener.Get(alvo).onClick = _ =>
                    {
                        Camera câm = UICamera.currentCamera;
                        // The click point is turned into the target's local space; a negative x
                        // means left of its pivot, stepping back, and without a camera the step
                        // goes forward.
                        float lado = câm != null
                            ? alvo.transform.InverseTransformPoint(câm.ScreenToWorldPoint(UICamera.lastEventPosition)).x
                            : 1f;
                        Passo(sn, lado < 0f ? -1 : 1);
                    };
                    foreach (UIButton b in cópia.GetComponentsInChildren<UIButton>(true))
                    {
                        if (b.gameObject == alvo) continue;
                        // Only buttons with a handler aimed outside the copied row are rewired;
                        // buttons whose handlers all target inside the row keep them.
                        if (!b.onClick.Exists(d => d.target != null && !d.target.transform.IsChildOf(linha))) continue;
                        // Direction comes from where the button sits relative to the target: left
                        // goes back, otherwise forward.
                        int dir = alvo.transform.InverseTransformPoint(b.transform.position).x < 0f ? -1 : 1;
                        b.onClick.Clear();
                        b.onClick.Add(new EventDelegate(() => Passo(sn, dir)));
                    }
                    foreach (UIEventTrigger et in cópia.GetComponentsInChildren<UIEventTrigger>(true))
                    {
                        if (!et.onClick.Exists(d => d.target != null && !d.target.transform.IsChildOf(linha))) continue;
                        int dir = alvo.transform.InverseTransformPoint(et.transform.position).x < 0f ? -1 : 1;
                        et.onClick.Clear();
                        et.onClick.Add(new EventDelegate(() => Passo(sn, dir)));
                    }

                    Transform ancora = depoisDe != null ? grade.transform.Find(depoisDe) : null;
                    // Placed right after depoisDe when that row exists, otherwise at the end of
                    // the grid.
                    if (ancora != null) linha.SetSiblingIndex(ancora.GetSiblingIndex() + 1);
                    else linha.SetAsLastSibling();
                    seletores[id + nome] = s = sn;
                    Plugin.Log.LogInfo("[opcoes] linha " + nome + " criada (so setas)");
                }
                else
                {
                    popup.isLocalized = false;
                    // Copied handlers and the receiver are cleared so a change on the copy no
                    // longer reaches the template's handlers.
                    popup.onChange.Clear();                                     // tira o disparo do modelo clonado
                    Traverse.Create(popup).Field("eventReceiver").SetValue(null);
                    popup.onChange.Add(new EventDelegate(() =>
                    {
                        if (atualizando) return;                                // veio do próprio Criar, ao sincronizar o valor
                        // A value not among the items gives -1 and is ignored.
                        int mudança = popup.items.IndexOf(popup.value);
                        if (mudança < 0) return;
                        valor.text = popup.value;
                        mudou(mudança);
                        Plugin.Log.LogInfo("[opcoes] " + nome + ": " + popup.value);
                    }));
                    foreach (UIButton b in cópia.GetComponentsInChildren<UIButton>(true))
                    {
                        // Only handlers aimed outside the row are replaced, as in the arrow-only
                        // branch.
                        if (!b.onClick.Exists(d => d.target != null && !d.target.transform.IsChildOf(linha))) continue;
                        b.onClick.Clear();
                        b.onClick.Add(new EventDelegate(() => Alternar(popup))); // click de mouse = próxima escolha
                    }
                    foreach (UIEventTrigger et in cópia.GetComponentsInChildren<UIEventTrigger>(true))
                    {
                        if (!et.onClick.Exists(d => d.target != null && !d.target.transform.IsChildOf(linha))) continue;
                        et.onClick.Clear();
                        et.onClick.Add(new EventDelegate(() => Alternar(popup)));
                    }

                    Transform ancora = depoisDe != null ? grade.transform.Find(depoisDe) : null;
                    if (ancora != null) linha.SetSiblingIndex(ancora.GetSiblingIndex() + 1);
                    else linha.SetAsLastSibling();

                    // Mudou is not stored here; the callback captured at creation stays in the
                    // onChange closure, so later calls with another mudou do not replace it.
                    seletores[id + nome] = s = new Seletor { Popup = popup, Valor = valor, Titulo = tit };
                    Plugin.Log.LogInfo("[opcoes] linha " + nome + " criada");
                }
            }

            List<string> itensAtuais = itens();
            if (s.SoSetas)
            {
                s.Itens = itensAtuais;
                // The index is clamped to the list, e.g. a current value of 7 with 5 items shows
                // item 4.
                s.Indice = Mathf.Clamp(atual(), 0, itensAtuais.Count - 1);
                if (s.Titulo != null) s.Titulo.text = titulo;
                s.Valor.text = itensAtuais[s.Indice];
                linha.gameObject.SetActive(true);
                return;
            }
            s.Popup.items = itensAtuais;                     // a lista pode ter mudado
            // itemData mirrors items so each entry carries its own text.
            s.Popup.itemData = new List<object>(itensAtuais);
            if (s.Titulo != null) s.Titulo.text = titulo;

            string valorAtual = itensAtuais[Mathf.Clamp(atual(), 0, itensAtuais.Count - 1)];
            // The flag makes the onChange handler return, so syncing the value does not call
            // mudou; finally clears it even if the setter throws.
            atualizando = true;
            try { s.Popup.value = valorAtual; }               // move o marcador e a caixa; onChange ignorado
            finally { atualizando = false; }
            s.Valor.text = valorAtual;
            // The copy is shown because the template row may start hidden.
            linha.gameObject.SetActive(true);                // a base pode começar oculta
        }

        // Anda uma casa na lista, sem dar a volta
        static void Passo(Seletor s, int dir)
        {
            if (s.Itens == null || s.Itens.Count == 0) return;
            // Clamped with no wrap, e.g. at index 0 with dir -1 the index stays 0 and nothing
            // fires.
            int novo = Mathf.Clamp(s.Indice + dir, 0, s.Itens.Count - 1);
            if (novo == s.Indice) return;        // fim de lista: para (sem som de mudança)
            s.Indice = novo;
            s.Valor.text = s.Itens[novo];
            s.Mudou(novo);
            // Sound failures are swallowed so they cannot block the change already applied.
            try { JIME_AudioExtension.PlayCheckBoxSound(AudioController.Instance); } catch { }
        }

        static void Alternar(FFG_UIPopupList popup)
        {
            if (popup == null || popup.items.Count == 0) return;
            // Wraps around, e.g. 3 items at index 2 give 0; a value not in the list gives -1 + 1 =
            // 0, the first item.
            int próxima = (popup.items.IndexOf(popup.value) + 1) % popup.items.Count;
            popup.value = popup.items[próxima];      // move marcador, caixa e dispara o onChange
            try { JIME_AudioExtension.PlayCheckBoxSound(AudioController.Instance); } catch { }
        }

        // A linha é o filho direto da grade que tem o popup dentro dela
        internal static Transform LinhaDe(Transform t, UIGrid grade)
        {
            while (t != null && t.parent != grade.transform) t = t.parent;
            // Returns the grid's direct child that contains t, or null when t is not under the
            // grid.
            return t;
        }

        static string Caminho(Transform raiz, Transform alvo)
        {
            var partes = new List<string>();
            // Builds the path from alvo up to raiz; null when raiz is not an ancestor and an empty
            // string when alvo is raiz.
            for (Transform t = alvo; t != raiz; t = t.parent)
            {
                if (t == null) return null;
                partes.Insert(0, t.name);
            }
            return string.Join("/", partes);
        }

        static Transform Achar(Transform raiz, string caminho)
        {
            // An empty path means the root itself, matching what Caminho gives when alvo is raiz.
            return caminho.Length == 0 ? raiz : raiz.Find(caminho);
        }
    }
}
