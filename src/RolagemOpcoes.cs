/*
 * Turns the options grid into a vertical scrolling list once extra rows appear. Medir must run
 * before any row whose name starts with "Opcao" exists: it records the grid's original area as the
 * position and scale of an empty marker object under the window. Garantir later reads that marker
 * and wraps the grid once in a new clipped UIPanel. The panel gets a UIScrollView, a background
 * drag plate and a scrollbar. Garantir then calls Ajustar at once and again two frames later,
 * fitting plate and bar to the settled layout. Object names are the only state shared between
 * calls.
 */
using System.Collections;
using UnityEngine;
using HarmonyLib;
using FFG.JIME;

namespace JiMEFerramentas
{
    // As opções extras não cabem na janela: a grade vira uma lista rolável dentro da
    // área original das opções, com barra na borda.
    internal static class RolagemOpcoes
    {
        /// <summary>
        /// Every lookup goes through these names with Find or a name comparison, so an object made
        /// by an earlier call is reused only while its name matches.
        /// </summary>
        const string NomeMarcador = "JanelaOpcoes";
        const string NomePainel = "RolagemOpcoes";   // nosso, para a gente reconhecê-lo
        const string NomeFundo = "FundoRolagem";     // placa invisível atrás, para o arraste valer
        const string NomeBarra = "BarraRolagem";

        // A janela das opções, mesmo depois de a grade ir para dentro do nosso painel
        static Transform Pai(UIGrid g)
        {
            // After Criar moves the grid under the panel, the grid's parent is the panel, so the
            // window is one level higher; both cases yield the same window for the marker and bar.
            return g.transform.parent != null && g.transform.parent.name == NomePainel
                ? g.transform.parent.parent
                : g.transform.parent;
        }

        public static void Medir(UIGrid grade)
        {
            // Grava a área original das opções, antes de surgirem as nossas linhas
            Transform janela = Pai(grade);
            // The marker is written once per window; later calls find it and keep the first
            // measurement.
            if (janela != null && janela.Find(NomeMarcador) == null)
            {
                bool feita = false;
                foreach (Transform filho in grade.transform)
                {
                    // Any existing "Opcao" row would already be inside the bounds, so the area is
                    // recorded only while the grid holds none.
                    if (filho.name.StartsWith("Opcao")) { feita = true; break; }
                }
                if (feita) return;
                // Bounds are relative to the window and stored as centre in localPosition and size
                // in localScale; e.g. a 600 by 400 area centred at (0, -50) gives position (0,
                // -50, 0) and scale (600, 400, 1).
                Bounds velha = NGUIMath.CalculateRelativeWidgetBounds(janela, grade.transform);
                GameObject marcador = new GameObject(NomeMarcador);
                marcador.transform.SetParent(janela, false);
                marcador.transform.localPosition = velha.center;
                marcador.transform.localScale = new Vector3(velha.size.x, velha.size.y, 1f);
            }
        }

        public static void Garantir(UIGrid grade)
        {
            Transform janela = Pai(grade);
            Transform marcador = janela != null ? janela.Find(NomeMarcador) : null;
            if (marcador == null) return; // sem a área medida: nada a rolar

            // Rebuilds the measured area from the marker: localPosition is the centre, localScale
            // the size.
            Bounds area = new Bounds(marcador.localPosition, marcador.localScale);

            // Only an active "Opcao" row counts, so extra rows that are present but hidden do not
            // cause wrapping.
            bool algumaVisivel = false;
            foreach (Transform filho in grade.transform)
            {
                if (filho.name.StartsWith("Opcao") && filho.gameObject.activeSelf) { algumaVisivel = true; break; }
            }

            // Já envelopada?
            UIScrollView vista;
            // Wrapping happens once; an already wrapped grid reuses its scroll view and is
            // refreshed even when no extra row is visible.
            if (grade.transform.parent.name == NomePainel)
                vista = grade.transform.parent.GetComponent<UIScrollView>();
            else
            {
                // Nenhuma opção nossa visível: não mexe na janela
                if (!algumaVisivel) return;
                vista = Criar(grade, janela, area);
            }
            if (vista == null) return;

            // Os colisores da grade (menos os dos sliders) também arrastam a rolagem
            foreach (Collider c in grade.GetComponentsInChildren<Collider>(true))
            {
                // Slider colliders are skipped so dragging a slider does not scroll, and colliders
                // that already carry UIDragScrollView are skipped so repeated calls add no
                // duplicates.
                if (c.GetComponentInParent<UISlider>() == null && c.GetComponent<UIDragScrollView>() == null)
                    c.gameObject.AddComponent<UIDragScrollView>().scrollView = vista;
            }

            Ajustar(grade, vista);

            // confere de novo um instante depois, quando o layout já assentou.
            Plugin.Instancia.StartCoroutine(AjustarDepois(grade, vista));
        }

        // Cria o painel com rolagem e embrulha a grade dentro dele
        static UIScrollView Criar(UIGrid grade, Transform janela, Bounds area)
        {
            UIPanel painelJanela = NGUITools.FindInParents<UIPanel>(janela.gameObject);
            GameObject go = new GameObject(NomePainel);
            go.layer = grade.gameObject.layer;
            go.transform.SetParent(janela, false);
            UIPanel painel = go.AddComponent<UIPanel>();
            // One above the window panel's depth, or 1 if none is found, so the clipped rows draw
            // over the window.
            painel.depth = (painelJanela != null ? painelJanela.depth : 0) + 1;
            painel.clipping = UIDrawCall.Clipping.SoftClip;
            // Recorte com folga nas bordas: as beiradas somem com a suavização
            painel.baseClipRegion = new Vector4(area.center.x, area.center.y,
                area.size.x + 80f, area.size.y + 6f);
            painel.clipSoftness = new Vector2(0f, 10f);

            UIScrollView vista = go.AddComponent<UIScrollView>();
            vista.movement = UIScrollView.Movement.Vertical;
            vista.dragEffect = UIScrollView.DragEffect.MomentumAndSpring;
            vista.restrictWithinPanel = true;
            vista.disableDragIfFits = true;
            vista.scrollWheelFactor = 0.5f;
            vista.showScrollBars = UIScrollView.ShowCondition.OnlyIfNeeded;

            // A grade passa para dentro da rolagem
            grade.transform.SetParent(go.transform, true);
            NGUITools.MarkParentAsChanged(grade.gameObject);

            // Placa clicável junto com a grade: arrastar pelo fundo também rola (Ajustar a mede)
            GameObject fundo = new GameObject(NomeFundo);
            fundo.layer = grade.gameObject.layer;
            fundo.transform.SetParent(go.transform, false);
            UIWidget w = fundo.AddComponent<UIWidget>();
            // Depth -100 keeps the plate below every row widget.
            w.depth = -100;
            NGUITools.AddWidgetCollider(fundo);
            fundo.AddComponent<UIDragScrollView>().scrollView = vista;

            // Barra vertical na borda da janela
            vista.verticalScrollBar = Barra(janela, painelJanela);

            Plugin.Log.LogInfo("[opcoes] rolagem criada");
            return vista;
        }

        // O layout das opções é ajustado em vários frames: refaz a rolagem depois que
        // ele assentou, para a beirada de baixo bater
        static IEnumerator AjustarDepois(UIGrid grade, UIScrollView vista)
        {
            yield return null;
            yield return null;
            // Two frames later either object may have been destroyed, so both are checked before
            // use.
            if (grade == null || vista == null) yield break;
            grade.Reposition();
            vista.panel.Refresh();
            Ajustar(grade, vista);
        }

        // Mede de novo a grade, ajusta o fundo de arraste e põe a barra na borda direita do recorte
        static void Ajustar(UIGrid grade, UIScrollView vista)
        {
            Transform fundo = vista.transform.Find(NomeFundo);
            UIWidget w = fundo != null ? fundo.GetComponent<UIWidget>() : null;
            if (w != null)
            {
                // The plate takes the grid's bounds in panel space, at least 2 by 2 so its
                // collider is never empty.
                Bounds b = NGUIMath.CalculateRelativeWidgetBounds(vista.transform, grade.transform);
                w.transform.localPosition = b.center;
                w.width = Mathf.Max(2, Mathf.RoundToInt(b.size.x));
                w.height = Mathf.Max(2, Mathf.RoundToInt(b.size.y));
                NGUITools.UpdateWidgetCollider(w.gameObject);
            }

            // Content bounds are recomputed and the view restricted again after the plate and rows
            // changed size.
            vista.InvalidateBounds();
            vista.ResetPosition();

            UIScrollBar barra = vista.verticalScrollBar as UIScrollBar;
            if (barra != null)
            {
                Transform deTela = barra.transform.parent;  // a janela inteira (eixo da tela)
                // NGUI world corners run bottom-left, top-left, top-right, bottom-right, so 2 and
                // 3 are the top and bottom of the clip's right edge.
                Vector3[] canto = vista.panel.worldCorners;
                Vector3 cima = deTela.InverseTransformPoint(canto[2]);
                Vector3 baixo = deTela.InverseTransformPoint(canto[3]);
                // e.g. a right edge from y 200 to y -206 gives height 406 - 12 = 394, centre y -3,
                // and x 14 units inside the edge.
                float altura = Mathf.Abs(cima.y - baixo.y) - 12f;
                barra.transform.localPosition = new Vector3(cima.x - 14f, (cima.y + baixo.y) / 2f, 0f);
                foreach (UIWidget wb in barra.GetComponentsInChildren<UIWidget>(true))
                {
                    // Track and marker widgets alike take this height, at least 20.
                    wb.height = Mathf.Max(20, Mathf.RoundToInt(altura));
                    NGUITools.UpdateWidgetCollider(wb.gameObject);
                }
            }
            vista.UpdateScrollbars(true);
        }

        // Barra simples: trilho escuro e marcador dourado, acima de todos os widgets da janela
        static UIScrollBar Barra(Transform pai, UIPanel painelPai)
        {
            Transform existente = pai.Find(NomeBarra);
            // An existing bar is returned untouched, without re-measuring depths.
            if (existente != null) return existente.GetComponent<UIScrollBar>();

            int profundidade = 0;
            if (painelPai != null)
            {
                // The new widgets sit one and two above the highest depth in the window panel, so
                // they draw over its widgets.
                foreach (UIWidget wp in painelPai.widgets)
                    profundidade = Mathf.Max(profundidade, wp.depth);
            }

            GameObject go = new GameObject(NomeBarra);
            go.layer = pai.gameObject.layer;

            // Each strip is Unity's white texture tinted by cor, 6 by 100, with a collider so it
            // takes clicks and drags.
            UITexture Faixa(string nome, Color cor, int prio)
            {
                GameObject g = new GameObject(nome);
                g.layer = go.layer;
                g.transform.SetParent(go.transform, false);
                UITexture t = g.AddComponent<UITexture>();
                t.mainTexture = Texture2D.whiteTexture;
                t.color = cor;
                t.width = 6; t.height = 100;
                t.depth = prio;
                NGUITools.AddWidgetCollider(g);
                return t;
            }

            go.transform.SetParent(pai, false);
            UITexture trilho = Faixa("Trilho", new Color(0f, 0f, 0f, 0.35f), profundidade + 1);
            UITexture puxador = Faixa("Marcador", new Color(0.66f, 0.55f, 0.36f, 0.95f), profundidade + 2);

            UIScrollBar barra = go.AddComponent<UIScrollBar>();
            barra.backgroundWidget = trilho;
            barra.foregroundWidget = puxador;
            // TopToBottom puts the start of the scroll at the top of the track.
            barra.fillDirection = UIProgressBar.FillDirection.TopToBottom;
            return barra;
        }
    }
}
