/*
 * Checks what the plugin applies at start-up for each license state. With no recognised license,
 * only the texts and the update check are set up. With a license, the Harmony patches and the TV
 * map component are added. A failure during start-up is logged, and not even the texts are
 * registered.
 */
using System.IO;
using System.Linq;
using FFG.JIME;
using HarmonyLib;
using JiMEFerramentas;
using UnityEngine;
using Xunit;

public class InicioTestes
{
    /// <summary>
    /// GetPatchInfo gives null for a method with no patches; the `== true` turns that case into
    /// false.
    /// </summary>
    static bool Ajustado(System.Type tipo, string metodo) =>
        Harmony.GetPatchInfo(AccessTools.Method(tipo, metodo))?.Owners.Contains("exemplo.jime.ferramentas") == true;

    [Fact]
    public void SemLicencaSoOsTextosEAAtualizacao()
    {
        // A license file is written, but without the licensed patch from Cena, Licenca does not
        // accept it.
        var plugin = Cena.Carregar();
        Assert.True(Cena.NoLog("JiME Ferramentas desligado pela licenca (licenca nao reconhecida para ferramentas 1.2.0)."));
        Assert.Equal("Ok", Localization.Get("FER_OK"));
        Assert.Null(plugin.GetComponent<MapaTV>());
        Assert.False(Ajustado(typeof(UIOptionsPage), "Show"));
        Assert.False(Ajustado(typeof(Adventure), "CoroutineRunSetup"));
        Assert.False(Cena.NoLog("carregado"));
    }

    [Fact]
    public void ComLicencaTodosOsAjustesEAMapaTV()
    {
        var plugin = Cena.Carregar(licenciado: true);
        Assert.True(Cena.NoLog("JiME Ferramentas carregado."));
        Assert.NotNull(plugin.GetComponent<MapaTV>());
        Assert.True(Ajustado(typeof(UIOptionsPage), "Show"));
        Assert.True(Ajustado(typeof(Adventure), "CoroutineRunSetup"));
        Assert.Equal("Ok", Localization.Get("FER_OK"));
    }

    [Fact]
    public void UmaFalhaNoInicioFicaNoLogENadaEAplicado()
    {
        // Passing null, rather than "", makes the loader receive no DLL path, which makes start-up
        // fail.
        Cena.Carregar(local: null);
        Assert.True(Cena.NoLog("Falha ao iniciar"));
        // The texts were never registered, so the lookup falls back to returning the key itself.
        Assert.Equal("FER_OK", Localization.Get("FER_OK"));
    }
}
