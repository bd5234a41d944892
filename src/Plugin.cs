/*
 * Runs once when the plugin loads. It stores the logger, this instance and the plugin's folder in
 * static fields, starts the license check and its watching coroutine, and checks for a newer
 * release. Only then does it apply Harmony patches. Without an active license, only the two nested
 * text patches of Textos are applied. Otherwise every type in the assembly marked with
 * HarmonyPatch is patched and a MapaTV component is added. Any exception during start is logged
 * and skips the remaining steps.
 */
using System;
using System.Reflection;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using FFG.Common;
using FFG.JIME;

namespace JiMEFerramentas
{
    [BepInPlugin("exemplo.jime.ferramentas", "JiME Ferramentas", "1.2.0")]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Filled first in Awake; RolagemOpcoes and Seletores write through Log and run coroutines
        /// on Instancia, so they rely on Awake having run.
        /// </summary>
        public static ManualLogSource Log;
        public static Plugin Instancia;
        public static string Pasta;

        void Awake()
        {
            Log = Logger;
            Instancia = this;
            Pasta = System.IO.Path.GetDirectoryName(Info.Location);

            try
            {
                Nuvem.Iniciar();

                JiMEComum.Licenca.Iniciar(Nuvem.Url, Nuvem.Chave, Pasta, "ferramentas", "ferramentas", Info.Metadata.Version.ToString(),
                    m => Log.LogInfo(m), m => Log.LogWarning(m), Textos.Definir, "FER_LICENCA");
                StartCoroutine(JiMEComum.Licenca.Vigiar());
                Atualizacao.Verificar(Info.Location); // compara a versão instalada com a publicada

                var harmony = new Harmony("exemplo.jime.ferramentas");
                // Licenca.Ativo is read after Licenca.Iniciar has been called, so the patch choice
                // follows that call's outcome.
                if (!JiMEComum.Licenca.Ativo)
                {
                    // Sem licença válida: só os textos e a checagem da nova versão
                    harmony.CreateClassProcessor(typeof(Textos).GetNestedType("PatchGet", BindingFlags.NonPublic)).Patch();
                    harmony.CreateClassProcessor(typeof(Textos).GetNestedType("PatchHas", BindingFlags.NonPublic)).Patch();
                    StartCoroutine(Atualizacao.Vigiar());
                    Log.LogInfo("JiME Ferramentas desligado pela licenca (" + JiMEComum.Licenca.Motivo + ").");
                    return;
                }

                foreach (Type t in typeof(Plugin).Assembly.GetTypes())
                {
                    if (t.GetCustomAttributes(typeof(HarmonyPatch), false).Length == 0) continue;
                    // Each patch class gets its own try, so one failing class is logged and the
                    // others are still applied.
                    try { harmony.CreateClassProcessor(t).Patch(); }
                    catch (Exception ex) { Log.LogError("Ajuste " + t.FullName + " nao aplicado: " + ex.GetBaseException().Message); }
                }
                gameObject.AddComponent<MapaTV>();
                StartCoroutine(Atualizacao.Vigiar()); // confere a nova versão durante a sessão
                Log.LogInfo("JiME Ferramentas carregado.");
            }
            catch (Exception e)
            {
                Log.LogError("Falha ao iniciar: " + e);
            }
        }
    }
}
