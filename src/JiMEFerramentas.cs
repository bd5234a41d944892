/*
 * Shows the current board on a second display through an extra orthographic camera, and adds TV
 * rows to the game's options page. MapaTV reads every setting from PlayerPrefs on each use, so an
 * option change takes effect on the next frame without any notification. Each time the map object
 * changes, Update anchors the view to the plane of the start tile. It then either sizes the view
 * from the TV diagonal and the start hex, or measures all visible tiles twice a second and eases
 * toward them. The NGUI zoom and direction buttons call the same static Mover, Centralizar and
 * MudarZoom that the keys use, and Opcoes hooks the options page's Show to add its selectors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using FFG.JIME;
using FFG.Common;
using HarmonyLib;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace JiMEFerramentas
{
    // ---- O mapa numa TV: camera ortografica propria numa segunda tela --------
    public class MapaTV : MonoBehaviour
    {
        private const string PrefLigado = "FER_TV_LIGADO";   // '1' = mostra o mapa na TV
        private const string PrefTela   = "FER_TV_TELA";     // indice do monitor
        /// <summary>
        /// Zoom is stored as text such as "150%" so that it matches an entry of Zooms and the
        /// options selector can find its index.
        /// </summary>
        private const string PrefZoom   = "FER_TV_ZOOM";
        private const string PrefReal   = "FER_TV_REAL";
        private const string PrefPolegadas = "FER_TV_POLEGADAS";

        /// <summary>
        /// Set in Awake so the static setters can reach the live component; they do nothing to the
        /// view while it is null.
        /// </summary>
        private static MapaTV inst;
        private Camera cam;
        /// <summary>
        /// Index into Display.displays that the camera targets; it stays -1 until Ativar succeeds,
        /// which keeps the buttons hidden because Botoes requires a value above 0.
        /// </summary>
        private int telaAtiva = -1;
        /// <summary>
        /// Unscaled time of the next tile measurement in whole-map mode.
        /// </summary>
        private float proximaMedida;
        /// <summary>
        /// Camera position: a point on the board plane pushed 500 units out along ancoraNormal,
        /// well inside the 1 to 4000 clip range.
        /// </summary>
        private Vector3 alvoPos;
        private Quaternion ancoraRot = Quaternion.identity;
        private float alvoTam = 10f;      // metade da vista, pelo mapa medido agora (sem zoom)
        private float hexMundo;           // comprimento do hexagono no plano
        /// <summary>
        /// False until a valid target exists; Update blanks the camera while it is false, and the
        /// first Medir after it snaps the camera instead of easing.
        /// </summary>
        private bool temAlvo;

        // a vista segue os mapas deste capitulo: o Map atual e a ancora da peca de comeco
        private Map ancoraMapa;
        /// <summary>
        /// Centre of the start tile's hexes; together with ancoraNormal it defines the board plane
        /// that every view position is projected onto.
        /// </summary>
        private Vector3 ancoraCentro;
        private Vector3 ancoraNormal;

        // deslocamento da vista na escala real, em hexagonos da peca de comeco
        private static Vector2 desloc;

        /// <summary>
        /// Root of the NGUI buttons, built lazily on the first frame they should appear; setas is
        /// the direction pad under it, shown only at real scale.
        /// </summary>
        private GameObject botoes;
        private GameObject setas;
        private UILabel rotuloZoom;
        /// <summary>
        /// Cleared for good if building the buttons throws, so a failed build is not retried every
        /// frame.
        /// </summary>
        private bool mostrarBotoes = true;

        /// <summary>
        /// Real size of one hex in centimetres, paired with hexMundo to convert between game units
        /// and cm on the TV.
        /// </summary>
        private const float HexagonoCm = 3.74f;
        private const float CorrecaoReal = 1.02f;
        public static bool Real => PlayerPrefs.GetInt(PrefReal, 1) == 1;
        public static string PolegadasTexto => PlayerPrefs.GetString(PrefPolegadas, "42\"");
        public static readonly string[] Polegadas = { "24\"", "27\"", "32\"", "40\"", "42\"", "43\"", "48\"", "50\"", "55\"", "58\"", "60\"", "65\"", "70\"", "75\"", "80\"", "85\"" };
        public static void DefinirReal(bool v) { PlayerPrefs.SetInt(PrefReal, v ? 1 : 0); PlayerPrefs.Save(); }
        public static void DefinirPolegadas(string p) { PlayerPrefs.SetString(PrefPolegadas, p); PlayerPrefs.Save(); }
        /// <summary>
        /// Strips the inch mark before parsing with the invariant culture, so "42\"" gives 42 on
        /// any system locale; text that cannot be parsed falls back to 42.
        /// </summary>
        private static float PolegadasValor => float.TryParse(PolegadasTexto.TrimEnd('"'), System.Globalization.NumberStyles.Float,
                                                              System.Globalization.CultureInfo.InvariantCulture, out var p) ? p : 42f;
        public static readonly string[] Zooms = { "70%", "80%", "90%", "100%", "110%", "120%", "130%", "140%", "150%", "160%", "170%", "180%", "190%", "200%" };

        /// <summary>
        /// Both the stored switch and the licence check must pass, and Update reads this every
        /// frame, so either one turning off blanks the TV on the next frame.
        /// </summary>
        public static bool Ligado => PlayerPrefs.GetInt(PrefLigado, 0) == 1 && JiMEComum.Licenca.Pode("mapa_tv");
        /// <summary>
        /// Never below 1, because display 0 is the one the game runs on.
        /// </summary>
        public static int Tela => Mathf.Max(1, PlayerPrefs.GetInt(PrefTela, 1));
        public static string ZoomTexto => PlayerPrefs.GetString(PrefZoom, "100%");
        /// <summary>
        /// "150%" becomes 1.5 and a stored "5%" is raised to the floor of 0.2; unparsable text
        /// means 1. The view size is divided by this, so a larger zoom shows less of the board.
        /// </summary>
        private static float Zoom => float.TryParse(ZoomTexto.TrimEnd('%'), System.Globalization.NumberStyles.Float,
                                                    System.Globalization.CultureInfo.InvariantCulture, out var z)
                                       ? Mathf.Max(0.2f, z / 100f) : 1f;

        // Tela primaria nao entra: la esta o jogo.
        public static List<string> NomesTelas()
        {
            // List position i describes display i+1, which is why the options row stores index+1;
            // with three displays this gives "Monitor 2" and "Monitor 3".
            var nomes = new List<string>();
            for (int i = 1; i < Display.displays.Length; i++)
                nomes.Add($"Monitor {i + 1}");
            // The placeholder keeps the selector from being empty when only one display exists;
            // choosing it stores display 1, which Ativar then reports as not found.
            if (nomes.Count == 0) nomes.Add("Nenhuma TV");
            return nomes;
        }

        public static void DefinirLigado(bool v)
        {
            // Saved before touching the component so the choice persists even when no MapaTV
            // exists yet; Start will then switch on from it.
            PlayerPrefs.SetInt(PrefLigado, v ? 1 : 0);
            PlayerPrefs.Save();
            if (inst == null) return;
            if (v) inst.Ativar(); else inst.Desligar();
        }

        /// <summary>
        /// Re-running Ativar moves the existing camera to the new display, and it only does so
        /// while the TV is on.
        /// </summary>
        public static void DefinirTela(int i) { PlayerPrefs.SetInt(PrefTela, i); PlayerPrefs.Save(); if (Ligado && inst != null) inst.Ativar(); }
        public static void DefinirZoom(string z) { PlayerPrefs.SetString(PrefZoom, z); PlayerPrefs.Save(); }

        private void Awake() { inst = this; }
        private void Start() { if (Ligado) Ativar(); }

        private void Ativar()
        {
            // A display index that does not exist only logs and returns, which leaves cam null or
            // on its old display.
            int tela = Tela;
            if (tela >= Display.displays.Length) { Plugin.Log.LogInfo($"[tv] monitor {tela + 1} nao encontrado ({Display.displays.Length} monitor(es))"); return; }
            // Unity cannot deactivate a secondary display once it is activated, so it is activated
            // once and then only the camera is turned on or off.
            if (!Display.displays[tela].active) { Display.displays[tela].Activate(); Plugin.Log.LogInfo($"[tv] monitor {tela + 1} ligado ({Display.displays[tela].systemWidth}x{Display.displays[tela].systemHeight})"); }
            if (cam == null)
            {
                var go = new GameObject("FerCameraTV");
                go.transform.SetParent(transform, false);
                cam = go.AddComponent<Camera>();
                cam.orthographic = true;
                cam.clearFlags = CameraClearFlags.SolidColor;
                cam.backgroundColor = new Color(0.02f, 0.024f, 0.016f);
                cam.depth = 100;
                // An empty culling mask draws only the background colour; Update copies the game
                // camera's mask here only once a target is ready.
                cam.cullingMask = 0;          // nada ate haver um desenho pronto para mostrar
                cam.nearClipPlane = 1f;
                cam.farClipPlane = 4000f;
                cam.allowHDR = false;         // sem surpresa de tom na TV
                cam.allowMSAA = true;
                // Fog is switched off only around this camera's render, so the game's own camera
                // keeps its fog.
                go.AddComponent<SemNeblina>();
            }
            // Re-targeting on every call lets DefinirTela move the same camera between displays.
            cam.targetDisplay = tela;
            cam.enabled = true;
            telaAtiva = tela;
        }

        private void Desligar()
        {
            // esconde na hora
            if (cam != null) cam.cullingMask = 0;
            // Clears the target so that, when the TV is switched back on, the next measurement
            // snaps rather than easing from a stale view.
            temAlvo = false;
        }

        public static void Mover(int dx, int dy)
        {
            // Offset in start-hex lengths, applied only in real-size mode; it is static, so it is
            // shared by the buttons and any instance and is reset by Ancorar and Centralizar.
            desloc += new Vector2(dx, dy);
            Plugin.Log.LogInfo($"[tv] vista: {desloc.x:0}, {desloc.y:0} hexagonos da peca inicial");
        }

        public static void Centralizar()
        {
            desloc = Vector2.zero;
            Plugin.Log.LogInfo("[tv] vista: peca inicial");
        }

        // A vista mira o tabuleiro pela normal do primeiro hexagono da peca de comeco.
        private bool Ancorar(Map mapa, Camera mundo)
        {
            // The view is oriented from the start tile only; it returns false without changing any
            // anchor when that tile or its first hex is missing, and Update then retries on the
            // next frame.
            var inicio = mapa.StartTile;
            if (inicio == null || inicio.Hexes == null || inicio.Hexes.Length == 0 || inicio.Hexes[0] == null) return false;
            Vector3 centro = Vector3.zero;
            foreach (var h in inicio.Hexes) centro += h.transform.position;
            centro /= inicio.Hexes.Length;
            var hex = inicio.Hexes[0];
            // Corners 0, 2 and 4 of a hexagon form a triangle, so their cross product is
            // perpendicular to the hex face; if the corners are degenerate the normalised result
            // is zero and the check below rejects it.
            var p0 = hex.GetCornerPosition(0, true); var p2 = hex.GetCornerPosition(2, true); var p4 = hex.GetCornerPosition(4, true);
            var normal = Vector3.Cross(p2 - p0, p4 - p0).normalized;
            if (normal.sqrMagnitude < 0.5f) return false;
            // The normal is flipped to point toward the game camera, so the TV camera is placed on
            // the same side of the board as the player's view.
            if (Vector3.Dot(mundo.transform.position - centro, normal) < 0f) normal = -normal;   // a normal de fora
            // The distance from corner 0 to corner 2 is the game-space length that is matched to
            // HexagonoCm, and it is also the unit of one pan step.
            hexMundo = (p0 - p2).magnitude;
            // Projecting the game camera's up onto the board plane keeps the TV's orientation the
            // same as the game's; world up and then forward are fallbacks for when the projection
            // is nearly zero.
            var cima = Vector3.ProjectOnPlane(mundo.transform.up, normal);     // o "pra cima" da vista do jogo, no plano
            if (cima.sqrMagnitude < 0.0001f) cima = Vector3.ProjectOnPlane(Vector3.up, normal);
            if (cima.sqrMagnitude < 0.0001f) cima = Vector3.ProjectOnPlane(Vector3.forward, normal);
            // The camera looks along -normal, into the board, with that projected up as its top.
            ancoraRot = Quaternion.LookRotation(-normal, cima.normalized);
            ancoraCentro = centro;
            ancoraNormal = normal;
            ancoraMapa = mapa;
            // A new chapter map clears the pan and the target, so real mode starts centred on the
            // start tile and whole-map mode re-snaps on its first measurement.
            desloc = Vector2.zero;
            temAlvo = false;
            Plugin.Log.LogInfo($"[tv] capitulo novo: TV fixa na peca inicial (hexagono no jogo {hexMundo:0.###}; tamanho real {HexagonoCm} cm)");
            return true;
        }

        private void Update()
        {
            // With no camera or the TV off, the buttons are hidden and the TV shows only the
            // background.
            if (cam == null || !Ligado)
            {
                Botoes(false);
                if (cam != null) cam.cullingMask = 0;
                return;
            }
            TeclasZoom();
            var mundo = CameraDoMundo();
            // Buttons appear only during play with the world camera active and a secondary display
            // in use.
            Botoes(mostrarBotoes && mundo != null && telaAtiva > 0);
            if (mundo == null) { cam.cullingMask = 0; temAlvo = false; return; }
            var mapa = SingletonBehaviour<GameController>.Instance.GameMap;
            // Comparing object references re-anchors once per new Map; while anchoring fails, the
            // TV stays blank.
            if (ancoraMapa != mapa && !Ancorar(mapa, mundo)) { cam.cullingMask = 0; return; }
            var display = Display.displays[telaAtiva];
            // The aspect is taken from the TV's own resolution; without a height it keeps the
            // previous value, and below 0.1 it falls back to 16:9.
            if (display.renderingHeight > 0)
                cam.aspect = (float)display.renderingWidth / display.renderingHeight;
            float aspecto = cam.aspect > 0.1f ? cam.aspect : 16f / 9f;
            // Copying the game camera's layers makes the TV draw the same objects the player sees.
            cam.cullingMask = mundo.cullingMask;
            if (Real)
            {
                // tamanho real: a altura da TV em cm, pela diagonal em polegadas e o aspecto,
                // convertida em unidades do jogo pelo hexagono da peca de comeco
                float alturaCm = (PolegadasValor * 2.54f) / Mathf.Sqrt(1f + aspecto * aspecto);
                alvoTam = alturaCm * hexMundo / HexagonoCm / 2f * CorrecaoReal;   // metade da vista (tamanho ortografico)
                // Panning moves along the view's own right and up axes in whole hex lengths, so
                // one button press shifts the board by one start hex on the TV.
                alvoPos = ancoraCentro + (ancoraRot * Vector3.right * desloc.x + ancoraRot * Vector3.up * desloc.y) * hexMundo
                          + ancoraNormal * 500f;
                // Real mode is set directly every frame, with no easing, so a pan or zoom shows at
                // once.
                cam.transform.SetPositionAndRotation(alvoPos, ancoraRot);
                cam.orthographicSize = alvoTam / Zoom;
                temAlvo = true;
                return;
            }
            // mapa inteiro: mede os ladrilhos duas vezes por segundo, e deixa a vista
            // alcancar o alvo
            if (Time.unscaledTime >= proximaMedida) { proximaMedida = Time.unscaledTime + 0.5f; Medir(mapa, aspecto); }
            if (!temAlvo) { cam.cullingMask = 0; return; }
            // At 60 fps the step is about 0.067, closing roughly that share of the remaining gap
            // each frame; it is clamped to 1 so a long frame lands on the target exactly.
            float passo = Mathf.Clamp01(Time.unscaledDeltaTime * 4f);
            cam.transform.position = Vector3.Lerp(cam.transform.position, alvoPos, passo);
            cam.transform.rotation = ancoraRot;
            cam.orthographicSize = Mathf.Lerp(cam.orthographicSize, alvoTam / Zoom, passo);
        }

        /// <summary>
        /// Returns null outside the map scene, before GameController exists, or while another
        /// camera is current, which makes Update blank the TV.
        /// </summary>
        private static Camera CameraDoMundo()
        {
            // so vale durante a partida propriamente dita
            if (LevelLoader.CurrentScene != Scene.GameMap || !SingletonBehaviour<GameController>.IsInitialized) return null;
            var gc = SingletonBehaviour<GameController>.Instance;
            if (gc.GameMap == null || gc.CameraWorld == null || gc.CurrentCamera != gc.CameraWorld) return null;
            return gc.CameraWorld.GetComponentInChildren<Camera>();
        }

        private void Medir(Map mapa, float aspecto)
        {
            // The bounds start from the first enabled renderer instead of the default empty
            // Bounds, which would otherwise pull the box toward the origin.
            Bounds tudo = default;
            bool tem = false;
            foreach (var secao in mapa.Sections)
                foreach (var tile in secao.Tiles)
                {
                    if (tile == null || !tile.IsVisible) continue;
                    foreach (var r in tile.GetComponentsInChildren<Renderer>())
                    {
                        if (!r.enabled) continue;
                        if (!tem) { tudo = r.bounds; tem = true; }
                        else tudo.Encapsulate(r.bounds);
                    }
                }
            // With no visible tile the target is dropped and Update blanks the TV until tiles
            // appear.
            if (!tem) { temAlvo = false; return; }
            // The box centre is projected onto the board plane through ancoraCentro, so the camera
            // height above the board stays fixed at 500 whatever the tiles' thickness.
            var centro = tudo.center - ancoraNormal * Vector3.Dot(tudo.center - ancoraCentro, ancoraNormal);
            alvoPos = centro + ancoraNormal * 500f;
            // tamanho necessario, no referencial da vista
            var oposto = Quaternion.Inverse(ancoraRot);
            float mx = 0f, my = 0f;
            // The bit patterns of i pick each of the box's 8 corners; rotating them into the
            // camera frame gives the half-width and half-height the view must cover.
            for (int i = 0; i < 8; i++)
            {
                var p = tudo.center + Vector3.Scale(tudo.extents, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1));
                var v = oposto * (p - centro);
                mx = Mathf.Max(mx, Mathf.Abs(v.x)); my = Mathf.Max(my, Mathf.Abs(v.y));
            }
            float folga = 1.06f;   // folga em volta do mapa
            // Orthographic size is half the height, so width is divided by the aspect: mx 30, my
            // 10 at 16:9 gives max(10, 16.9)*1.06 = 17.9.
            alvoTam = Mathf.Max(my, mx / aspecto) * folga;
            // The first target snaps the camera into place instead of gliding in from wherever it
            // was.
            if (!temAlvo) { cam.transform.SetPositionAndRotation(alvoPos, ancoraRot); cam.orthographicSize = alvoTam / Zoom; }
            temAlvo = true;
        }

        // Zoom da TV pelo teclado (mais/menos)
        private void TeclasZoom()
        {
            int passo = 0;
            // Equals is accepted because on many layouts plus shares that key without Shift.
            if (Input.GetKeyDown(KeyCode.KeypadPlus) || Input.GetKeyDown(KeyCode.Equals) || Input.GetKeyDown(KeyCode.Plus)) passo = 1;
            else if (Input.GetKeyDown(KeyCode.KeypadMinus) || Input.GetKeyDown(KeyCode.Minus)) passo = -1;
            if (passo != 0) MudarZoom(passo);
        }

        private static void MudarZoom(int passo)
        {
            // A stored value that is not in the list restarts from "100%"; the clamp keeps 200%
            // from wrapping, so + at index 13 stays at 13.
            int i = Array.IndexOf(Zooms, ZoomTexto);
            if (i < 0) i = Array.IndexOf(Zooms, "100%");
            i = Mathf.Clamp(i + passo, 0, Zooms.Length - 1);
            DefinirZoom(Zooms[i]);
            Plugin.Log.LogInfo("[tv] zoom " + Zooms[i]);
        }

        private void Botoes(bool mostrar)
        {
            // Hiding never builds anything; the panel is created only on the first frame it must
            // be shown.
            if (!mostrar) { if (botoes != null && botoes.activeSelf) botoes.SetActive(false); return; }
            if (botoes == null)
            {
                try { CriarBotoes(); }
                catch (Exception e) { Plugin.Log.LogWarning("[tv] botoes de zoom: " + e.Message); mostrarBotoes = false; return; }
            }
            if (!botoes.activeSelf) botoes.SetActive(true);
            // The direction pad follows the scale option live, since panning only has an effect at
            // real scale.
            if (setas != null && setas.activeSelf != Real) setas.SetActive(Real);   // os botoes de direcao so na escala real
            // The label is rewritten every frame, so zoom changes from keys or from the options
            // page show at once.
            if (rotuloZoom != null) rotuloZoom.text = "TV " + ZoomTexto;
        }

        private void CriarBotoes()
        {
            var ui = SingletonBehaviour<UI_Game>.Instance;
            // Uses the UIRoot that holds the game's message dialog, falling back to the first
            // root; without one the exception is caught by Botoes.
            var raizUI = NGUITools.FindInParents<UIRoot>(ui.MessageDialog.gameObject) ?? (UIRoot.list.Count > 0 ? UIRoot.list[0] : null);
            if (raizUI == null) throw new Exception("sem UIRoot");
            botoes = new GameObject("FerZoomTV") { layer = raizUI.gameObject.layer };
            botoes.transform.SetParent(raizUI.transform, false);
            var raiz = botoes.AddComponent<UIPanel>();
            // One above the highest existing panel depth, so the buttons draw over the game's own
            // UI.
            raiz.depth = UIPanel.list.Count > 0 ? UIPanel.list.Max(p => p.depth) + 1 : 100;
            // escala pelo tamanho ativo do UIRoot, na largura que ele ocupa na tela
            float altura = raizUI.activeHeight;
            // The root's virtual width follows the screen aspect: activeHeight 1080 on a 2560x1440
            // screen gives 1920 wide and k = 1.
            float largura = altura * Screen.width / Mathf.Max(1f, Screen.height);
            float k = Mathf.Min(largura / 1920f, altura / 1080f);
            var alvo = new GameObject("Conteudo") { layer = botoes.layer };
            alvo.transform.SetParent(botoes.transform, false);
            alvo.transform.localScale = Vector3.one * k;
            // The content is placed 150 scaled units in from the top-right corner of the root's
            // area.
            alvo.transform.localPosition = new Vector3(largura / 2f - 150f * k, altura / 2f - 150f * k, 0f);
            // Falls back to the dialog label's font when no font with that name is loaded.
            var agaramond = Resources.FindObjectsOfTypeAll<Font>().FirstOrDefault(f => f.name.StartsWith("AGaramondPro"));
            // The depth counter and the target transform travel by ref through Img and Bot, so
            // each widget draws above the one made before it.
            var v = new Montagem { dono = this, destino = alvo.transform, prof = 0 };
            // The card is made first so that it takes the lowest depth and sits behind the zoom
            // buttons and label.
            Img(Desenho.Cartao(250, 68, 34f, new Color(0.04f, 0.04f, 0.03f, 0.78f),
                                Desenho.Hex("#9a7b4b", 0.8f), 1.5f, false), 250f, 68f, Vector2.zero, Color.white, ref v);
            Seta(new Vector2(-88f, 0f), false, ref v);
            Seta(new Vector2(88f, 0f), true, ref v);
            var rotuloGo = new GameObject("Rotulo") { layer = botoes.layer };
            rotuloGo.transform.SetParent(alvo.transform, false);
            rotuloZoom = rotuloGo.AddComponent<UILabel>();
            if (agaramond != null) rotuloZoom.trueTypeFont = agaramond;
            else rotuloZoom.ambigiousFont = ui.MessageDialog.GetComponentInChildren<UILabel>(true).ambigiousFont;
            rotuloZoom.fontSize = 24;
            rotuloZoom.fontStyle = FontStyle.Bold;
            rotuloZoom.color = Desenho.Hex("#EFE4C8", 1f);
            rotuloZoom.effectStyle = UILabel.Effect.Shadow;
            rotuloZoom.effectColor = new Color(0f, 0f, 0f, 0.8f);
            rotuloZoom.alignment = NGUIText.Alignment.Center;
            rotuloZoom.overflowMethod = UILabel.Overflow.ShrinkContent;
            rotuloZoom.width = 112; rotuloZoom.height = 34;
            rotuloZoom.depth = ++v.prof;
            // The direction pad gets its own object, so a single SetActive can show or hide it;
            // drawing continues under it from v.destino.
            setas = new GameObject("Setas") { layer = botoes.layer };
            setas.transform.SetParent(alvo.transform, false);
            setas.transform.localPosition = new Vector3(0f, -150f, 0f);   // embaixo dos botões de zoom
            v.destino = setas.transform;
            Img(Desenho.Cartao(184, 184, 30f, new Color(0.04f, 0.04f, 0.03f, 0.78f),
                                Desenho.Hex("#9a7b4b", 0.8f), 1.5f, false), 184f, 184f, Vector2.zero, Color.white, ref v);
            // Glyph points lie on a 24x24 grid centred at (12,12), matching the 24-pixel image Bot
            // draws.
            Bot(new Vector2(0f, 58f), "cima", new[] { new[] { new Vector2(6, 15), new Vector2(12, 9), new Vector2(18, 15) } },
                () => Mover(0, 1), tam: 50, v: ref v);
            Bot(new Vector2(0f, -58f), "baixo", new[] { new[] { new Vector2(6, 9), new Vector2(12, 15), new Vector2(18, 9) } },
                () => Mover(0, -1), tam: 50, v: ref v);
            Bot(new Vector2(-58f, 0f), "esquerda", new[] { new[] { new Vector2(15, 6), new Vector2(9, 12), new Vector2(15, 18) } },
                () => Mover(-1, 0), tam: 50, v: ref v);
            Bot(new Vector2(58f, 0f), "direita", new[] { new[] { new Vector2(9, 6), new Vector2(15, 12), new Vector2(9, 18) } },
                () => Mover(1, 0), tam: 50, v: ref v);
            var alvoRet = new List<Vector2>();
            // Twenty-five points close a circle of radius 5, and the four short strokes make the
            // crosshair of the centre button.
            for (int i = 0; i <= 24; i++) { float a = i / 24f * Mathf.PI * 2f; alvoRet.Add(new Vector2(12 + 5 * Mathf.Cos(a), 12 + 5 * Mathf.Sin(a))); }
            Bot(Vector2.zero, "centro", new[] { alvoRet.ToArray(), new[] { new Vector2(12, 3), new Vector2(12, 7) }, new[] { new Vector2(12, 17), new Vector2(12, 21) }, new[] { new Vector2(3, 12), new Vector2(7, 12) }, new[] { new Vector2(17, 12), new Vector2(21, 12) } },
                () => Centralizar(), tam: 50, v: ref v);
            setas.SetActive(Real);
            Plugin.Log.LogInfo("[tv] botoes de zoom e direcional criados ao lado das Opcoes");
        }

        private UITexture Img(Texture tex, float w, float h, Vector2 pos, Color cor, ref Montagem v)
        {
            var go = new GameObject("Img") { layer = botoes.layer };
            go.transform.SetParent(v.destino, false);
            go.transform.localPosition = pos;
            var img = go.AddComponent<UITexture>();
            img.mainTexture = tex;
            img.color = cor;
            img.width = (int)w;
            img.height = (int)h;
            img.depth = ++v.prof;
            return img;
        }

        /// <summary>
        /// The background image gets the collider and button tint, and the glyph is drawn above it
        /// without a collider, so clicks land on the background.
        /// </summary>
        private void Bot(Vector2 pos, string nome, Vector2[][] linhas, Action clique, int tam, ref Montagem v)
        {
            var fundo = Img(Desenho.Cartao(tam, tam, tam / 2f, new Color(0.05f, 0.05f, 0.04f, 0.85f),
                                           Desenho.Hex("#9a7b4b", 1f), 2f, false), tam, tam, pos, new Color(0.9f, 0.9f, 0.9f, 1f), ref v);
            Img(Desenho.Tracos(nome, 48, Desenho.Hex("#E2C98F", 1f), 2.6f, linhas), 24f, 24f, pos, Color.white, ref v);
            NGUITools.AddWidgetCollider(fundo.gameObject);
            var cor = fundo.gameObject.AddComponent<UIButton>();
            cor.tweenTarget = fundo.gameObject;
            cor.defaultColor = fundo.color;
            cor.hover = Color.white;
            cor.pressed = new Color(0.7f, 0.7f, 0.7f, 1f);
            UIEventListener.Get(fundo.gameObject).onClick = _ =>
            {
                // A failed sound is ignored so that the click action still runs.
                try { JIME_AudioExtension.PlayCheckBoxSound(SingletonBehaviour<AudioController>.Instance); } catch { }
                clique();
            };
        }

        private void Seta(Vector2 pos, bool mais, ref Montagem v)
        {
            var linhas = mais
                ? new[] { new[] { new Vector2(6, 12), new Vector2(18, 12) }, new[] { new Vector2(12, 6), new Vector2(12, 18) } }
                : new[] { new[] { new Vector2(6, 12), new Vector2(18, 12) } };
            // The + button raises the zoom step and the - button lowers it, through the same
            // MudarZoom as the keys.
            Bot(pos, mais ? "mais" : "menos", linhas, () => MudarZoom(mais ? 1 : -1), 52, ref v);
        }

        // desliga a neblina so enquanto a camera da TV desenha
        private class SemNeblina : MonoBehaviour
        {
            /// <summary>
            /// The fog state saved before this camera renders, restored right after, so other
            /// cameras see the original setting.
            /// </summary>
            private bool antes;

            private void OnPreRender()
            {
                antes = RenderSettings.fog;
                RenderSettings.fog = false;
            }

            private void OnPostRender()
            {
                RenderSettings.fog = antes;
            }
        }

        /// <summary>
        /// Build context: the current parent transform and the last widget depth given out.
        /// </summary>
        private struct Montagem
        {
            public MapaTV dono;
            public Transform destino;
            public int prof;
        }
    }

    public static class Opcoes
    {
        private static readonly string[] Zooms = MapaTV.Zooms;

        /// <summary>
        /// Runs after each Show of the options page; the grid is a private field read by
        /// reflection, and nothing is added when it is missing.
        /// </summary>
        private static void Montar(UIOptionsPage pagina)
        {
            var grade = Traverse.Create(pagina).Field("GridAllOptions").GetValue<UIGrid>();
            if (grade == null) return;
            RolagemOpcoes.Medir(grade);
            // Each call after the first passes the name of the row made just before it.
            Seletores.Criar(pagina, grade, "OpcaoTVLigar", "Mapa na TV",
                () => new List<string> { "Desligado", "Ligado" },
                () => MapaTV.Ligado ? 1 : 0,
                i => MapaTV.DefinirLigado(i == 1), null, false);
            Seletores.Criar(pagina, grade, "OpcaoTVTela", "Tela da TV",
                MapaTV.NomesTelas,
                () => Mathf.Max(0, MapaTV.Tela - 1),
                i => MapaTV.DefinirTela(i + 1), "OpcaoTVLigar", false);
            Seletores.Criar(pagina, grade, "OpcaoTVEscala", "Escala na TV",
                () => new List<string> { "Mapa inteiro", "Tamanho real" },
                () => MapaTV.Real ? 1 : 0,
                i => MapaTV.DefinirReal(i == 1), "OpcaoTVTela", false);
            Seletores.Criar(pagina, grade, "OpcaoTVPolegadas", "Tamanho da TV",
                () => new List<string>(MapaTV.Polegadas),
                () => Mathf.Max(0, Array.IndexOf(MapaTV.Polegadas, MapaTV.PolegadasTexto)),
                i => MapaTV.DefinirPolegadas(MapaTV.Polegadas[i]), "OpcaoTVEscala", true);
            Seletores.Criar(pagina, grade, "OpcaoTVZoom", "Zoom na TV",
                () => new List<string>(Zooms),
                () => Mathf.Clamp(Array.IndexOf(Zooms, MapaTV.ZoomTexto), 0, Zooms.Length - 1),
                i => MapaTV.DefinirZoom(Zooms[i]), "OpcaoTVPolegadas", true);
            // Reposition lays out the new rows in the grid before the scrolling is adjusted for
            // the larger content.
            grade.Reposition();
            RolagemOpcoes.Garantir(grade);
        }

        [HarmonyPatch(typeof(UIOptionsPage), "Show")]
        private static class PatchOpcoes
        {
            private static void Postfix(UIOptionsPage __instance)
            {
                // Errors are only logged, so a failure here leaves the game's own options page
                // working.
                try { Opcoes.Montar(__instance); }
                catch (Exception e) { Plugin.Log.LogWarning($"[opcoes] linhas da TV: {e}"); }
            }
        }
    }
}
