/*
 * The maker's licence check, shared by its plugins. Iniciar finds the player's licence file in the
 * plugin's folder and asks the licence service whether it may use this product at this version;
 * the answer sets Ativo, Motivo and the features Pode allows before Iniciar returns. No licence
 * file, a service that can't be reached and a refusal each leave it inactive with their own
 * Motivo. Vigiar asks again every ten minutes of the session, off the main thread, and a lapse
 * turns every feature off. The service answers in lines: "ativa", the features separated by
 * commas and the holder; or "recusada" and the reason.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using UnityEngine;

namespace JiMEComum
{
    public static class Licenca
    {
        private const float Intervalo = 600f;   // segundos entre as consultas da sessão

        public static bool Ativo { get; private set; }
        public static string Motivo { get; private set; } = "licenca nao verificada";
        private static HashSet<string> recursos = new HashSet<string>();

        private static string url, chave, arquivo, produto, versao, chaveTexto;
        private static Action<string> info, aviso;
        private static Action<string, string> definirTexto;

        public static void Iniciar(string url, string chave, string pasta, string produto, string nomeArquivo, string versao,
            Action<string> info, Action<string> aviso, Action<string, string> definirTexto, string chaveTexto)
        {
            Licenca.url = url; Licenca.chave = chave; Licenca.produto = produto; Licenca.versao = versao;
            arquivo = Path.Combine(pasta, nomeArquivo + ".licenca");
            Licenca.info = info; Licenca.aviso = aviso; Licenca.definirTexto = definirTexto; Licenca.chaveTexto = chaveTexto;
            Aplicar(Perguntar());
        }

        public static bool Pode(string recurso) => Ativo && recursos.Contains(recurso);

        /// <summary>Runs while the licence is active; the question goes to a worker thread, so no frame waits for it.</summary>
        public static IEnumerator Vigiar()
        {
            while (Ativo)
            {
                float proxima = Time.unscaledTime + Intervalo;
                while (Time.unscaledTime < proxima) yield return null;
                var consulta = Task.Run(() => Perguntar());
                while (!consulta.IsCompleted) yield return null;
                Aplicar(consulta.Result);
            }
        }

        // A resposta do serviço; sem licença ou sem serviço, uma recusa com o motivo daqui
        private static string Perguntar()
        {
            if (!File.Exists(arquivo)) return "recusada\nnenhuma licenca em " + arquivo;
            try
            {
                var pedido = WebRequest.Create(url + "licenca?produto=" + Uri.EscapeDataString(produto) + "&versao=" + Uri.EscapeDataString(versao)
                    + "&chave=" + Uri.EscapeDataString(chave) + "&licenca=" + Uri.EscapeDataString(File.ReadAllText(arquivo).Trim()));
                pedido.Timeout = 10000;
                using (var resposta = pedido.GetResponse())
                using (var leitor = new StreamReader(resposta.GetResponseStream()))
                    return leitor.ReadToEnd();
            }
            catch (Exception e) { return "recusada\nservico de licencas inacessivel: " + e.Message; }
        }

        private static void Aplicar(string resposta)
        {
            var linhas = resposta.Replace("\r", "").Split('\n');
            Ativo = linhas[0] == "ativa";
            recursos = new HashSet<string>(Ativo && linhas.Length > 1 ? linhas[1].Split(',') : new string[0]);
            Motivo = Ativo ? "" : linhas.Length > 1 ? linhas[1] : "resposta invalida do servico";
            var titular = Ativo && linhas.Length > 2 ? linhas[2] : "";
            if (Ativo) info("[licenca] ativa para " + titular + " (" + string.Join(", ", recursos) + ")");
            else aviso("[licenca] inativa: " + Motivo);
            definirTexto(chaveTexto, Ativo ? "Licença de " + titular : "Sem licença: " + Motivo);
        }
    }
}
