/*
 * Substituto do jogo: só as classes e os membros que o plug-in chama, com o comportamento de que
 * ele depende. Jogo.Abrir monta a cena que o plug-in encontra no jogo: a UIRoot com o diálogo de
 * mensagem e a página de opções (a linha do tamanho da fonte), o som, o controle da partida com a
 * câmera do mundo, a fonte e as imagens das fichas (lisas, no lugar das do jogo, e ilegíveis por
 * GetPixels como as dele). O mapa de cada partida é montado por quem a roda, com estas classes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using FFG.Common;
using FFG.JIME;
using UnityEngine;

/// <summary>
/// Imitates the game's classes that the plugin calls, which have no game behind them: Jogo.Abrir
/// fills the localization texts, makes the font and the token textures (marked unreadable), and
/// builds the UI root with its camera, the audio controller, UI_Game holding the hidden message
/// dialog, the closed options page, and the world camera under GameController, then sets the scene
/// to the main menu. The singletons register themselves in Awake. A dialog button runs its action,
/// or closes the dialog when it has none. The font-size arrows step within the item list and save
/// the choice in PlayerPrefs. Adventure setup records one step per frame.
/// </summary>
public class SingletonBehaviour<T> : MonoBehaviour where T : MonoBehaviour
{
    public static T Instance { get; private set; }
    public static bool IsInitialized => Instance != null;
    protected virtual void Awake() => Instance = this as T;
}

namespace FFG.Common
{
    public class AudioController : SingletonBehaviour<AudioController> { }

    /// <summary>As chaves dos textos dos botões do diálogo; sem elas, um botão "Ok".</summary>
    public struct PopupOptions
    {
        public string ButtonKey, SecondButtonKey;
    }
}

namespace FFG.JIME
{
    public static class JIME_AudioExtension
    {
        /// <summary>O substituto não toca som.</summary>
        public static void PlayCheckBoxSound(this AudioController audio) { }
    }

    public enum Scene { MainMenu, GameMap }

    public static class LevelLoader
    {
        public static Scene CurrentScene;
    }

    public class LocalizationPacket
    {
        public readonly string Key;
        public LocalizationPacket(string key) { Key = key; }
    }

    public class FFG_UIPopupList : UIPopupList { }

    public class UI_Game : SingletonBehaviour<UI_Game>
    {
        public MessageDialog MessageDialog;
    }

    public class MessageDialog : MonoBehaviour
    {
        public UILabel Texto;
        /// <summary>O botão principal e o segundo, que só aparece quando pedido.</summary>
        public GameObject[] Botoes;
        Action[] acoes = new Action[2];

        public bool IsShowingMessage => gameObject.activeSelf;

        public void ShowNormalMessage(LocalizationPacket message, PopupOptions options, bool modal, Action onButton, Action onSecondButton = null)
        {
            Texto.text = Localization.Get(message.Key);
            acoes = new[] { onButton, onSecondButton };
            Botoes[0].GetComponentInChildren<UILabel>(true).text = Localization.Get(options.ButtonKey ?? "UI_OK");
            Botoes[1].GetComponentInChildren<UILabel>(true).text = Localization.Get(options.SecondButtonKey ?? "");
            Botoes[1].SetActive(onSecondButton != null);
            gameObject.SetActive(true);
        }

        public void Close() => gameObject.SetActive(false);

        internal static MessageDialog Montar(Transform pai)
        {
            var go = new GameObject("MessageDialog");
            go.transform.SetParent(pai, false);
            var d = go.AddComponent<MessageDialog>();
            d.Texto = Jogo.Widget<UILabel>(go.transform, "Texto", 800, 300, new Vector2(0, 60));
            d.Botoes = new GameObject[2];
            for (int i = 0; i < 2; i++)
            {
                int k = i;
                var b = d.Botoes[i] = Jogo.Widget<UITexture>(go.transform, "Botao" + i, 200, 60, new Vector2(i * 240 - 120, -150)).gameObject;
                NGUITools.AddWidgetCollider(b);
                UIEventListener.Get(b).onClick = _ => { if (d.acoes[k] != null) d.acoes[k](); else d.Close(); };
                Jogo.Widget<UILabel>(b.transform, "Rotulo", 180, 50, Vector2.zero);
            }
            go.SetActive(false);
            return d;
        }
    }

    public class UIOptionsPage : MonoBehaviour
    {
        UIGrid GridAllOptions;
        FFG_UIPopupList PopupFontSize;
        UILabel LabelSelectedFontSize;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Show()
        {
            gameObject.SetActive(true);
            PopupFontSize.value = PlayerPrefs.GetString("FontSize", PopupFontSize.items[1]);
            GridAllOptions.Reposition();
        }

        public void FontSizeLeft() => Passo(-1);
        public void FontSizeRight() => Passo(1);
        void Passo(int d) => PopupFontSize.value = PopupFontSize.items[Mathf.Clamp(PopupFontSize.items.IndexOf(PopupFontSize.value) + d, 0, PopupFontSize.items.Count - 1)];

        public void OnFontSizeChanged()
        {
            LabelSelectedFontSize.text = PopupFontSize.value;
            PlayerPrefs.SetString("FontSize", PopupFontSize.value);
        }

        /// <summary>A janela de opções, fechada, com a grade e a linha do tamanho da fonte.</summary>
        internal static UIOptionsPage Montar(Transform pai)
        {
            var go = new GameObject("OptionsPage");
            go.transform.SetParent(pai, false);
            go.SetActive(false);
            var p = go.AddComponent<UIOptionsPage>();
            go.AddComponent<UIPanel>().depth = 5;
            Jogo.Widget<UITexture>(go.transform, "Fundo", 1000, 700, Vector2.zero);
            var grade = new GameObject("Grid");
            grade.transform.SetParent(go.transform, false);
            grade.transform.localPosition = new Vector3(0, 200, 0);
            p.GridAllOptions = grade.AddComponent<UIGrid>();
            var linha = new GameObject("FontSize");
            linha.transform.SetParent(grade.transform, false);
            Jogo.Widget<UILabel>(linha.transform, "Title", 300, 40, new Vector2(-350, 0)).gameObject.AddComponent<UILocalize>().key = "UI_FONT_SIZE";
            Seta(linha.transform, "Left", -20, p.FontSizeLeft);
            var popup = Jogo.Widget<UITexture>(linha.transform, "Popup", 200, 40, new Vector2(120, 0)).gameObject;
            NGUITools.AddWidgetCollider(popup);
            p.PopupFontSize = popup.AddComponent<FFG_UIPopupList>();
            p.PopupFontSize.items.AddRange(new[] { "Pequena", "Média", "Grande" });
            p.PopupFontSize.onChange.Add(new EventDelegate(p.OnFontSizeChanged));
            p.LabelSelectedFontSize = Jogo.Widget<UILabel>(popup.transform, "Value", 180, 36, Vector2.zero);
            Seta(linha.transform, "Right", 260, p.FontSizeRight);
            return p;
        }

        static void Seta(Transform linha, string nome, float x, EventDelegate.Callback clique)
        {
            var b = Jogo.Widget<UITexture>(linha, nome, 40, 40, new Vector2(x, 0)).gameObject;
            NGUITools.AddWidgetCollider(b);
            b.AddComponent<UIButton>().onClick.Add(new EventDelegate(clique));
        }
    }

    public class GameController : SingletonBehaviour<GameController>
    {
        public Map GameMap;
        public GameObject CameraWorld, CurrentCamera;
    }

    public class Map
    {
        public List<MapSection> Sections = new List<MapSection>();
        public Tile StartTile;
    }

    public class MapSection
    {
        public List<Tile> Tiles = new List<Tile>();
    }

    public class Tile : MonoBehaviour
    {
        public Hex[] Hexes;
        public bool IsVisible = true;
        public TileModel Model;
        public List<Space> Spaces = new List<Space>();
    }

    public class TileModel
    {
        public string Id;
        public TileImage Image;
    }

    public class TileImage
    {
        public Texture2D Asset;
    }

    /// <summary>Um hexágono deitado no plano do tabuleiro (x, z), de raio Raio.</summary>
    public class Hex : MonoBehaviour
    {
        public float Raio = 1f;
        public Vector3 GetCornerPosition(int canto, bool mundo)
        {
            float a = Mathf.PI / 3f * canto;
            var local = new Vector3(Raio * Mathf.Cos(a), 0, Raio * Mathf.Sin(a));
            return mundo ? transform.TransformPoint(local) : local;
        }
    }

    public class Space
    {
        public bool HasDarkness, HasEncounter;
        public MapNode Node;
    }

    public class MapNode
    {
        public Token3DManager.TokenTypes Token3DType;
    }

    public class Token3DManager
    {
        public enum TokenTypes { None, SearchToken, ThreatToken, DwarfToken, ElfToken, HobbitToken, HumanToken, DoorToken }
    }

    public enum AdventureTypes { Story, Custom }

    public class AdventureModel
    {
        public string NameKey;
    }

    public class Adventure : MonoBehaviour
    {
        public AdventureTypes Type;
        public AdventureModel Model;
        bool _isRunningSetup;
        /// <summary>Os passos da preparação que o jogo já fez, na ordem.</summary>
        public readonly List<string> PassosFeitos = new List<string>();

        /// <summary>O jogo começa a preparação da aventura.</summary>
        public void Preparar() => StartCoroutine(CoroutineRunSetup());

        [MethodImpl(MethodImplOptions.NoInlining)]
        IEnumerator CoroutineRunSetup()
        {
            _isRunningSetup = true;
            foreach (var passo in new[] { "tabuleiro", "herois", "fichas" })
            {
                PassosFeitos.Add(passo);
                Debug.Log("[jogo] preparacao: " + passo);
                yield return null;
            }
            _isRunningSetup = false;
        }
    }

    public class GameData
    {
        public static GameData Game = new GameData();
        public SerializedGame SerializedGame = new SerializedGame();
    }

    public class SerializedGame
    {
        public List<string> CompletedAdventureIds = new List<string>();
    }

    public static class FFGTools
    {
        /// <summary>O número em algarismos romanos.</summary>
        public static string GetNumeralString(int n)
        {
            var s = "";
            int[] valores = { 10, 9, 5, 4, 1 };
            string[] letras = { "X", "IX", "V", "IV", "I" };
            for (int i = 0; i < valores.Length; i++)
                for (; n >= valores[i]; n -= valores[i]) s += letras[i];
            return s;
        }
    }

    public static class Jogo
    {
        public static readonly string[] Fichas = { "Search-Token", "Threat-Token", "Dwarf-Token", "Elf-Token", "Hobbit-Token", "Human-Token", "Darkness-Token" };
        public static UIOptionsPage PaginaOpcoes { get; private set; }

        /// <summary>Monta a cena do jogo no menu principal.</summary>
        public static void Abrir()
        {
            Localization.Textos["UI_OK"] = "Ok";
            Localization.Textos["UI_FONT_SIZE"] = "Tamanho da fonte";
            for (int i = 1; i <= 10; i++) Localization.Textos["UI_CHAPTER_" + FFGTools.GetNumeralString(i)] = "Capítulo " + FFGTools.GetNumeralString(i);
            new Font("AGaramondPro-Regular");
            foreach (var nome in Fichas) Texture2D.Cheia(64, 64, new Color(0.6f, 0.55f, 0.45f, 1f), nome).isReadable = false;

            var raiz = new GameObject("UI Root");
            raiz.AddComponent<UIRoot>();
            var cameraUI = new GameObject("Camera");
            cameraUI.transform.SetParent(raiz.transform, false);
            var cam = cameraUI.AddComponent<Camera>();
            cam.orthographic = true;
            cam.orthographicSize = Screen.height / 2f;
            new GameObject("AudioController").AddComponent<AudioController>();
            var ui = new GameObject("UI_Game");
            ui.transform.SetParent(raiz.transform, false);
            ui.AddComponent<UI_Game>().MessageDialog = MessageDialog.Montar(ui.transform);
            PaginaOpcoes = UIOptionsPage.Montar(raiz.transform);

            var mundo = new GameObject("CameraWorld");
            var principal = new GameObject("Main Camera");
            principal.transform.SetParent(mundo.transform, false);
            principal.AddComponent<Camera>().cullingMask = 0x7f;
            var gc = new GameObject("GameController").AddComponent<GameController>();
            gc.CameraWorld = gc.CurrentCamera = mundo;
            LevelLoader.CurrentScene = Scene.MainMenu;
        }

        internal static T Widget<T>(Transform pai, string nome, int largura, int altura, Vector2 pos) where T : UIWidget
        {
            var go = new GameObject(nome);
            go.transform.SetParent(pai, false);
            go.transform.localPosition = pos;
            var w = go.AddComponent<T>();
            w.width = largura; w.height = altura;
            if (w is UILabel l) l.trueTypeFont = Resources.FindObjectsOfTypeAll<Font>()[0];
            return w;
        }
    }
}
