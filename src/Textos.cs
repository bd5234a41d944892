/*
 * Holds the mod's interface texts by FER_ key and makes the game's Localization serve them through
 * two Harmony prefixes. For a known FER_ key, Get returns the mod's text and Has returns true, and
 * the original method is skipped. Every other key falls through to the game.
 */
using System.Collections.Generic;
using HarmonyLib;

namespace JiMEFerramentas
{
    /// <summary>Textos das Ferramentas, servidos pelo Localization do jogo para as chaves FER_.</summary>
    public static class Textos
    {
        static readonly Dictionary<string, string> textos = new Dictionary<string, string>
        {
            { "FER_ATUALIZADA",
              "[i]Uma nova versão das Ferramentas chegou dos portões de Valfenda.[/i]\n\nReinicie o jogo para aplicar a atualização." },
            { "FER_REINICIAR", "Reiniciar" },
            { "FER_DEPOIS", "Depois" },
            { "FER_COMECAR", "Começar" },
            { "FER_PREPARACAO", "" },
            { "FER_TV_DESLIGAR", "O mapa na TV foi desligado. A TV fica escura até você reiniciar o jogo." },
            { "FER_OK", "Ok" },
        };

        /// <summary>
        /// A null or unknown key is returned unchanged.
        /// </summary>
        public static string Texto(string chave) => chave != null && textos.TryGetValue(chave, out var t) ? t : chave;

        /// <summary>Define (ou sobrescreve) um texto em runtime.</summary>
        public static void Definir(string chave, string texto) => textos[chave] = texto;

        /// <summary>Responde pelas chaves FER_ conhecidas antes do Localization do jogo.</summary>
        [HarmonyPatch(typeof(Localization), nameof(Localization.Get), new[] { typeof(string), typeof(bool), typeof(ulong) })]
        static class PatchGet
        {
            static bool Prefix(string key, ref string __result)
            {
                // Returning true lets the game's Get run; returning false keeps the mod's text in
                // __result.
                if (key == null || !key.StartsWith("FER_") || !textos.TryGetValue(key, out var t)) return true;
                __result = t;
                return false;
            }
        }

        [HarmonyPatch(typeof(Localization), nameof(Localization.Has))]
        static class PatchHas
        {
            static bool Prefix(string key, ref bool __result)
            {
                // Only keys this class holds answer true here; other FER_ keys are left to the
                // game.
                if (key == null || !key.StartsWith("FER_") || !textos.ContainsKey(key)) return true;
                __result = true;
                return false;
            }
        }
    }
}
