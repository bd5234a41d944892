/*
 * Checks the plugin's self-update against a published folder served by the local cloud. When the
 * published DLL has a higher version, the installed DLL is swapped for it, the previous file stays
 * beside it with a ".velha" suffix, and a dialog offers restarting or waiting. When the version is
 * the same, the installed DLL keeps its bytes, while a leftover ".velha" is removed by the next
 * check. A newer version published later in the session is still picked up once enough game time
 * passes.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading.Tasks;
using FFG.JIME;
using HarmonyLib;
using JiMEFerramentas;
using UnityEngine;
using Xunit;

public class AtualizacaoTestes
{
    // Uma build publicada: uma DLL do plug-in na versão dada
    static string Publicar(string versao)
    {
        // Each call gets its own temporary folder, so two published builds in one test never
        // overwrite each other.
        var pasta = Directory.CreateTempSubdirectory("jime-pub-").FullName;
        // The assembly has just a name, a version and an empty module; the test compares the
        // swapped file byte for byte.
        var dll = new PersistedAssemblyBuilder(new AssemblyName("JiMEFerramentas") { Version = new Version(versao) }, typeof(object).Assembly);
        dll.DefineDynamicModule("JiMEFerramentas");
        dll.Save(Path.Combine(pasta, "JiMEFerramentas.dll"));
        // Como na build de verdade, a pasta traz também outras DLLs
        File.Copy(typeof(Harmony).Assembly.Location, Path.Combine(pasta, "0Harmony.dll"));
        // The folder path is what Cena.Carregar passes to the local cloud as the published folder.
        return pasta;
    }

    /// <summary>
    /// The `true` argument lets GetComponentInChildren find the label even when it is inactive.
    /// </summary>
    static string Rotulo(int botao) => UI_Game.Instance.MessageDialog.Botoes[botao].GetComponentInChildren<UILabel>(true).text;

    [Fact]
    public void VersaoNovaEntraNoLugarEOJogadorEAvisado()
    {
        // Version 1.3.0 is higher than the 1.2.0 the loaded plugin reports at start-up, so the
        // update path is taken.
        var publicada = Publicar("1.3.0");
        Cena.Carregar(publicada: publicada);
        var caixa = UI_Game.Instance.MessageDialog;
        // The check runs in the background, so frames keep running, for up to 10 seconds, until
        // the dialog opens.
        Cena.Ate(() => caixa.IsShowingMessage);
        Assert.Equal(File.ReadAllBytes(Path.Combine(publicada, "JiMEFerramentas.dll")), File.ReadAllBytes(Cena.Dll));
        Assert.True(File.Exists(Cena.Dll + ".velha"));
        Assert.Equal(Textos.Texto("FER_ATUALIZADA"), caixa.Texto.text);
        Assert.Equal(("Reiniciar", "Depois"), (Rotulo(0), Rotulo(1)));

        Cena.Clicar(caixa.Botoes[0]);
        Assert.True(Application.Saindo);
        Assert.StartsWith("file://", Application.UrlAberta);
        Cena.Clicar(caixa.Botoes[1]);
        Assert.False(caixa.IsShowingMessage);
        // Ten more frames confirm the dialog is not reopened.
        Cena.Quadros(10);
        Assert.False(caixa.IsShowingMessage);
    }

    [Fact]
    public void MesmaVersaoNadaMudaAteUmaNovaSairNaSessao()
    {
        var publicada = Directory.CreateTempSubdirectory("jime-pub-").FullName;
        // Publishing the plugin's own DLL makes the published version equal to the installed one.
        File.Copy(typeof(Plugin).Assembly.Location, Path.Combine(publicada, "JiMEFerramentas.dll"));
        Cena.Carregar(publicada: publicada);
        // Sobras de uma troca anterior saem na primeira consulta.
        File.WriteAllText(Cena.Dll + ".velha", "sobra");
        // The private static field holds the Task of the running check, so the test can wait for
        // it to finish.
        var consulta = AccessTools.Field(typeof(Atualizacao), "consulta");
        // The check is run again because the leftover file is written only after loading.
        Atualizacao.Verificar(Cena.Dll);
        Cena.Ate(() => ((Task)consulta.GetValue(null)).IsCompleted);
        // A few frames let the work that follows the completed task run before the asserts.
        Cena.Quadros(5);
        Assert.False(File.Exists(Cena.Dll + ".velha"));
        Assert.Equal(File.ReadAllBytes(typeof(Plugin).Assembly.Location), File.ReadAllBytes(Cena.Dll));
        Assert.False(UI_Game.Instance.MessageDialog.IsShowingMessage);

        File.Copy(Path.Combine(Publicar("1.3.0"), "JiMEFerramentas.dll"), Path.Combine(publicada, "JiMEFerramentas.dll"), true);
        // A single frame of 1801 seconds moves game time far enough that a new check runs and
        // finds 1.3.0.
        Cena.Quadros(1, 1801f);
        Cena.Ate(() => UI_Game.Instance.MessageDialog.IsShowingMessage);
        Assert.True(File.Exists(Cena.Dll + ".velha"));
    }
}
