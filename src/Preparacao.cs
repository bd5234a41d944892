/*
 * Wraps the setup coroutine of story adventures so that, before the game lays out the table, the
 * map is read into a Dados record. That record holds the unique tiles by code with the start tile
 * first, counts of encounter tokens per type, and a count of darkness spaces. A Harmony postfix
 * swaps the returned enumerator for Antes. Antes reads the map, shows TelaPreparacao or, if
 * building it throws, the game's message box with text from TextoSimples, and waits until the
 * player closes it. Only then does it drain the original enumerator, so the game's own setup steps
 * still run unchanged and in order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using FFG.JIME;
using HarmonyLib;
using UnityEngine;

namespace JiMEFerramentas
{
    /// <summary>Antes da preparação da aventura, mostra as peças e fichas
    /// do mapa e espera o jogador fechar a tela para o jogo seguir.</summary>
    public static class Preparacao
    {
        // Tipos de ficha: tipo do jogo, nome exibido e arquivo da imagem.
        internal static readonly (Token3DManager.TokenTypes tipo, string nome, string arquivo)[] TiposFicha =
        {
            (Token3DManager.TokenTypes.SearchToken, "Busca", "Search-Token"),
            (Token3DManager.TokenTypes.ThreatToken, "Ameaça", "Threat-Token"),
            (Token3DManager.TokenTypes.DwarfToken, "Anão", "Dwarf-Token"),
            (Token3DManager.TokenTypes.ElfToken, "Elfo", "Elf-Token"),
            (Token3DManager.TokenTypes.HobbitToken, "Hobbit", "Hobbit-Token"),
            (Token3DManager.TokenTypes.HumanToken, "Humano", "Human-Token"),
        };

        // Envolve a corrotina de preparação do jogo.
        [HarmonyPatch(typeof(Adventure), "CoroutineRunSetup")]
        private static class PatchSetup
        {
            /// <summary>
            /// Runs after the original method has built its enumerator but before anything iterates
            /// it, so replacing __result delays the whole setup; non-story adventures and a false
            /// Licenca check keep the original enumerator untouched.
            /// </summary>
            private static void Postfix(Adventure __instance, ref IEnumerator __result)
            {
                if (__instance.Type != AdventureTypes.Story) return;
                if (!JiMEComum.Licenca.Pode("preparacao")) return;
                __result = Antes(__instance, __result);
            }
        }

        // Uma peça do mapa: código, imagem e se é a peça inicial.
        internal class Peca
        {
            public string Codigo;
            public Texture Imagem;
            public bool Inicial;
        }

        internal class Dados
        {
            public List<Peca> Pecas = new List<Peca>();
            public Dictionary<Token3DManager.TokenTypes, int> Fichas = new Dictionary<Token3DManager.TokenTypes, int>();
            public int Escuridao;
            public string Titulo;
        }

        // "159B / Cerco A / Adventures-to-Middle-Earth" -> "159B"
        private static readonly Regex Codigo = new Regex(@"\d{3}[AB]");

        /// <summary>
        /// Tries the model Id first, then the object name, taking three digits followed by A or B;
        /// with no match it returns the raw Id, or the name when the Id is null, so a null model
        /// with name "Tile 204A" gives "204A".
        /// </summary>
        private static string CodigoDa(Tile t)
        {
            var nome = t.Model != null ? t.Model.Id : null;
            var m = Codigo.Match(nome ?? "");
            if (!m.Success) m = Codigo.Match(t.name ?? "");
            return m.Success ? m.Value : (nome ?? t.name);
        }

        private static Dados Ler(Adventure aventura)
        {
            var mapa = GameController.Instance?.GameMap;
            // Returning null makes Antes skip the screen and run the original setup directly.
            if (mapa == null || mapa.Sections == null || mapa.Sections.Count == 0) return null;
            var d = new Dados();
            var inicial = CodigoDa(mapa.StartTile);
            var vistos = new HashSet<string>();
            foreach (var secao in mapa.Sections)
            {
                foreach (var tile in secao.Tiles)
                {
                    if (tile == null) continue;
                    var codigo = CodigoDa(tile);
                    // Tiles are listed once per code, and the start tile is flagged by comparing
                    // codes with CodigoDa of StartTile.
                    if (vistos.Add(codigo))
                    {
                        Texture img = null;
                        // Image lookup errors are swallowed, leaving Imagem null instead of
                        // aborting the read.
                        try { img = tile.Model?.Image?.Asset; } catch { }
                        d.Pecas.Add(new Peca { Codigo = codigo, Imagem = img, Inicial = codigo == inicial });
                    }
                    // Fichas: conta os espaços com encontro; escuridão à parte.
                    if (tile.Spaces != null)
                    {
                        foreach (var space in tile.Spaces)
                        {
                            if (space == null) continue;
                            // Darkness is counted before the node and encounter checks, so a dark
                            // space without an encounter still counts.
                            if (space.HasDarkness) d.Escuridao++;
                            var node = space.Node;
                            if (node == null) continue;
                            if (!space.HasEncounter) continue;
                            var tipo = node.Token3DType;
                            // None and door tokens are left out; any other type adds one to its
                            // entry, so two search spaces give Fichas[SearchToken] = 2.
                            if (tipo == Token3DManager.TokenTypes.None || tipo == Token3DManager.TokenTypes.DoorToken) continue;
                            d.Fichas[tipo] = d.Fichas.TryGetValue(tipo, out var sobe) ? sobe + 1 : 1;
                        }
                    }
                }
            }
            // No tiles means nothing to show, so null again skips the screen.
            if (d.Pecas.Count == 0) return null;
            // The start tile gets key 0 and sorts first, the rest by code string, e.g. start 200A,
            // then 101B, 159A.
            d.Pecas = d.Pecas.OrderBy(p => p.Inicial ? 0 : 1).ThenBy(p => p.Codigo).ToList();
            try
            {
                var nome = aventura.Model != null ? Localization.Get(aventura.Model.NameKey) : "";
                // The chapter is one more than the completed adventures, so 2 completed gives
                // chapter 3, looked up as UI_CHAPTER_ plus its numeral string.
                var capitulo = GameData.Game.SerializedGame.CompletedAdventureIds.Count + 1;
                var cap = Localization.Get("UI_CHAPTER_" + FFGTools.GetNumeralString(capitulo));
                // Without a name the title is just the chapter text; any exception here leaves an
                // empty title rather than failing the read.
                d.Titulo = string.IsNullOrEmpty(nome) ? cap : nome + "  ·  " + cap;
            }
            catch { d.Titulo = ""; }
            Plugin.Log.LogInfo($"[preparacao] {d.Titulo}: {d.Pecas.Count} pecas ({string.Join(", ", d.Pecas.Select(p => p.Codigo))}); "
                + $"{string.Join(", ", d.Fichas.Select(kv => kv.Key.ToString() + " x" + kv.Value))}; escuridao x{d.Escuridao}");
            return d;
        }

        // Fallback pra quando a tela montada não abre: texto na caixa padrão
        // (BBCode da caixa: [b], [i]).
        private static string TextoSimples(Dados d)
        {
            var l = new List<string> { "[b]Preparação do cenário[/b]", "" };
            var inicial = d.Pecas.FirstOrDefault(p => p.Inicial);
            if (inicial != null) l.Add("Peça inicial: [b]" + inicial.Codigo + "[/b]");
            var resto = d.Pecas.Where(p => !p.Inicial).Select(p => p.Codigo).ToList();
            if (resto.Count > 0) l.Add("Separe também: " + string.Join(", ", resto) + " (" + d.Pecas.Count + " peças no total)");
            // Follows TiposFicha order rather than dictionary order, and types absent from
            // TiposFicha are never listed here.
            var fichas = TiposFicha.Where(t => d.Fichas.ContainsKey(t.tipo)).Select(t => d.Fichas[t.tipo] + " " + t.nome.ToLowerInvariant()).ToList();
            if (d.Escuridao > 0) fichas.Add(d.Escuridao + " escuridão");
            if (fichas.Count > 0) l.Add("Fichas: " + string.Join(", ", fichas) + ".");
            l.Add("");
            l.Add("[i]Inimigos e terreno aparecem durante a partida.[/i]");
            return string.Join("\n", l);
        }

        // Roda no começo do CoroutineRunSetup, antes do jogo montar a mesa.
        private static IEnumerator Antes(Adventure aventura, IEnumerator original)
        {
            Dados d = null;
            try { d = Ler(aventura); }
            catch (Exception ex) { Plugin.Log.LogWarning("[preparacao] mapa nao lido: " + ex.Message); }
            if (d != null)
            {
                // Sets the private _isRunningSetup field by reflection before yielding, because
                // the original enumerator has not started and will not run until the screen
                // closes.
                Traverse.Create(aventura).Field("_isRunningSetup").SetValue(true);
                // Waits half a second of scaled game time before building the screen.
                yield return new WaitForSeconds(0.5f);
                // Se a tela montada não abre, cai na caixa padrão.
                var fechou = false;
                GameObject tela = null;
                // The callback sets fechou when the screen closes; the wait loop also ends if the
                // object is destroyed, since a destroyed Unity object compares equal to null.
                try { tela = TelaPreparacao.Criar(d, () => fechou = true); }
                catch (Exception ex)
                {
                    Plugin.Log.LogWarning("[preparacao] tela nao montada, usando a caixa de mensagem: " + ex);
                }
                if (tela != null)
                {
                    while (!fechou && tela != null) yield return null;
                    // Removes the screen when it closed through the callback but still exists.
                    if (tela != null) UnityEngine.Object.Destroy(tela);
                }
                else
                {
                    var caixa = UI_Game.Instance?.MessageDialog;
                    if (caixa != null)
                    {
                        // Registers the text under a key and shows it by that key; the close
                        // callback closes the box, and the loop polls IsShowingMessage each frame.
                        // With no dialog available, setup goes on without waiting.
                        Textos.Definir("FER_PREPARACAO", TextoSimples(d));
                        caixa.ShowNormalMessage(new LocalizationPacket("FER_PREPARACAO"), default(FFG.Common.PopupOptions), true, () => caixa.Close());
                        while (caixa.IsShowingMessage) yield return null;
                    }
                }
            }
            while (original.MoveNext()) yield return original.Current;
        }
    }
}
