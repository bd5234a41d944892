/*
 * Substituto local do serviço de nuvem do plug-in, em http://127.0.0.1:<porta>/. O lado das
 * licenças recusa sempre, com o motivo. O lado da publicação serve de verdade a build posta na
 * pasta dada: a versão da JiMEFerramentas.dll que está lá e o próprio arquivo.
 *   GET licenca?produto=&versao=&chave=&licenca=   -> "recusada\n<motivo>"
 *   GET publicacao/<produto>/versao                -> a versão publicada (404 sem build)
 *   GET publicacao/<produto>/arquivo               -> os bytes da DLL publicada
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;

public sealed class NuvemLocal : IDisposable
{
    readonly HttpListener ouvinte = new HttpListener();
    readonly string pasta;

    /// <summary>O endereço do serviço, com a barra no fim.</summary>
    public string Url { get; }

    public NuvemLocal(string pastaPublicada)
    {
        pasta = pastaPublicada;
        var livre = new TcpListener(IPAddress.Loopback, 0);
        livre.Start();
        int porta = ((IPEndPoint)livre.LocalEndpoint).Port;
        livre.Stop();
        Url = $"http://127.0.0.1:{porta}/";
        ouvinte.Prefixes.Add(Url);
        ouvinte.Start();
        Task.Run(Atender);
    }

    async Task Atender()
    {
        while (ouvinte.IsListening)
        {
            HttpListenerContext ctx;
            try { ctx = await ouvinte.GetContextAsync(); }
            catch (Exception) { return; }
            try { Responder(ctx); }
            catch (Exception e) { ctx.Response.StatusCode = 500; Escrever(ctx, Encoding.UTF8.GetBytes(e.Message)); }
        }
    }

    void Responder(HttpListenerContext ctx)
    {
        var q = ctx.Request.QueryString;
        var partes = ctx.Request.Url.AbsolutePath.Trim('/').Split('/');
        if (partes[0] == "licenca")
        {
            string motivo = string.IsNullOrEmpty(q["chave"]) ? "chave do servico ausente"
                : string.IsNullOrEmpty(q["licenca"]) ? "licenca vazia"
                : $"licenca nao reconhecida para {q["produto"]} {q["versao"]}";
            Escrever(ctx, Encoding.UTF8.GetBytes("recusada\n" + motivo));
            return;
        }
        var dll = Path.Combine(pasta, "JiMEFerramentas.dll");
        if (partes.Length != 3 || partes[0] != "publicacao" || !File.Exists(dll)) { ctx.Response.StatusCode = 404; Escrever(ctx, new byte[0]); return; }
        if (partes[2] == "versao") Escrever(ctx, Encoding.UTF8.GetBytes(AssemblyName.GetAssemblyName(dll).Version.ToString()));
        else Escrever(ctx, File.ReadAllBytes(dll));
    }

    static void Escrever(HttpListenerContext ctx, byte[] corpo)
    {
        ctx.Response.ContentLength64 = corpo.Length;
        ctx.Response.OutputStream.Write(corpo, 0, corpo.Length);
        ctx.Response.Close();
    }

    public void Dispose() => ouvinte.Close();
}
