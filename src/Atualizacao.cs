/*
 * Keeps the installed build current. Verificar, at start and off the main thread, asks the
 * publication service for the newest build of the plugin; when it is newer than the DLL at the
 * given location, it downloads it beside that DLL and swaps the two files, so the next start of
 * the game loads it (a loaded DLL can be renamed but not overwritten). Each check first removes
 * what an earlier swap left behind. Vigiar checks again every half hour of the session and, once
 * a newer build is in place, tells the player once through the game's message dialog: one button
 * restarts the game, the other closes the dialog.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using FFG.Common;
using FFG.JIME;
using UnityEngine;

namespace JiMEFerramentas
{
    public static class Atualizacao
    {
        private const float Intervalo = 1800f;   // segundos entre as consultas da sessão
        private static string local;
        private static Task consulta = Task.CompletedTask;
        /// <summary>Set once the newer build has replaced the file at local.</summary>
        private static volatile bool instalada;

        public static void Verificar(string local)
        {
            Atualizacao.local = local;
            instalada = false;
            consulta = Task.Run(() => Conferir());
        }

        private static void Conferir()
        {
            try
            {
                // o que uma troca anterior deixou
                File.Delete(local + ".velha");
                File.Delete(local + ".nova");
                var publicada = new Version(System.Text.Encoding.UTF8.GetString(Baixar("versao")));
                var atual = AssemblyName.GetAssemblyName(local).Version;
                if (Normal(publicada) <= Normal(atual)) return;
                File.WriteAllBytes(local + ".nova", Baixar("arquivo"));
                File.Move(local, local + ".velha");
                File.Move(local + ".nova", local);
                instalada = true;
                Plugin.Log.LogInfo("[atualizacao] versao " + publicada + " instalada; vale quando o jogo abrir de novo");
            }
            catch (Exception e) { Plugin.Log.LogWarning("[atualizacao] " + e.Message); }
        }

        // "1.3" e "1.3.0.0" são a mesma versão
        private static Version Normal(Version v) => new Version(v.Major, v.Minor, Math.Max(0, v.Build), Math.Max(0, v.Revision));

        private static byte[] Baixar(string recurso)
        {
            var pedido = WebRequest.Create(Nuvem.Url + "publicacao/ferramentas/" + recurso + "?chave=" + Uri.EscapeDataString(Nuvem.Chave));
            pedido.Timeout = 30000;
            using (var resposta = pedido.GetResponse())
            using (var dados = new MemoryStream())
            {
                resposta.GetResponseStream().CopyTo(dados);
                return dados.ToArray();
            }
        }

        public static IEnumerator Vigiar()
        {
            float proxima = Time.unscaledTime + Intervalo;
            while (!instalada)
            {
                yield return null;
                if (Time.unscaledTime < proxima || !consulta.IsCompleted) continue;
                proxima = Time.unscaledTime + Intervalo;
                consulta = Task.Run(() => Conferir());
            }
            // espera o diálogo do jogo estar livre
            MessageDialog caixa;
            while ((caixa = UI_Game.Instance?.MessageDialog) == null || caixa.IsShowingMessage) yield return null;
            caixa.ShowNormalMessage(new LocalizationPacket("FER_ATUALIZADA"), new PopupOptions { ButtonKey = "FER_REINICIAR", SecondButtonKey = "FER_DEPOIS" },
                true, Reiniciar, () => caixa.Close());
        }

        // Abre o jogo outra vez e fecha este
        private static void Reiniciar()
        {
            Application.OpenURL(new Uri(Process.GetCurrentProcess().MainModule.FileName).AbsoluteUri);
            Application.Quit();
        }
    }
}
