/*
 * Tests that FER_ text keys come from the mod while other keys fall back to the game's text. They
 * also test that Licenca stays inactive with a readable reason when the license is refused,
 * missing or unverifiable, and that it switches features off when the license drops mid-session.
 */
using System.IO;
using System.Linq;
using FFG.Common;
using JiMEComum;
using JiMEFerramentas;
using UnityEngine;
using Xunit;

public class TextosTestes
{
    [Fact]
    public void AsChavesFerVemDoModEAsOutrasDoJogo()
    {
        Cena.Carregar();
        Assert.Equal("Reiniciar", Localization.Get("FER_REINICIAR"));
        Assert.True(Localization.Has("FER_DEPOIS"));
        Assert.Equal("Tamanho da fonte", Localization.Get("UI_FONT_SIZE"));
        // Uma chave FER_ que o mod não tem cai no jogo.
        Assert.Equal("FER_NADA", Localization.Get("FER_NADA"));
        Assert.False(Localization.Has("FER_NADA"));
        // Textos.Definir adds a key at runtime, and from then on both Has and Get see it.
        Textos.Definir("FER_NADA", "agora tem");
        Assert.Equal("agora tem", Localization.Get("FER_NADA"));
        Assert.True(Localization.Has("FER_NADA"));
    }
}

public class LicencaTestes
{
    [Fact]
    public void RecusadaOuSemLicencaNadaLiga()
    {
        Cena.Carregar();
        Assert.False(Licenca.Ativo);
        // The default load has a license not recognized for version 1.2.0, and the same reason
        // reaches FER_LICENCA with the "Sem licença:" prefix.
        Assert.Equal("licenca nao reconhecida para ferramentas 1.2.0", Licenca.Motivo);
        Assert.False(Licenca.Pode("mapa_tv"));
        Assert.Equal("Sem licença: licenca nao reconhecida para ferramentas 1.2.0", Localization.Get("FER_LICENCA"));

        Cena.Carregar(comLicenca: false);
        Assert.False(Licenca.Pode("preparacao"));
        Assert.StartsWith("nenhuma licenca em " + Cena.Pasta, Licenca.Motivo);
        Assert.True(Cena.NoLog("JiME Ferramentas desligado pela licenca (nenhuma licenca em"));
    }

    [Fact]
    public void SemOServicoFicaInativaComOMotivo()
    {
        Cena.Carregar();
        // This loopback address is expected to have no service, so the check fails as unreachable.
        Licenca.Iniciar("http://127.0.0.1:9/", "testes", Cena.Pasta, "ferramentas", "ferramentas", "1.2.0", m => { }, m => { }, Textos.Definir, "FER_LICENCA");
        Assert.False(Licenca.Ativo);
        Assert.StartsWith("servico de licencas inacessivel", Licenca.Motivo);
    }

    [Fact]
    public void ALicencaQueCaiNaSessaoDesligaOsRecursos()
    {
        Cena.Carregar(licenciado: true);
        PlayerPrefs.SetInt("FER_TV_LIGADO", 1);
        Assert.True(MapaTV.Ligado);
        // After the first advance mapa_tv is still allowed; after the second, Cena.Ate waits until
        // the license is inactive, and then MapaTV reads as off despite the saved FER_TV_LIGADO
        // preference.
        Cena.Quadros(1, 590f);
        Assert.True(Licenca.Pode("mapa_tv"));
        Cena.Quadros(1, 20f);
        Cena.Ate(() => !Licenca.Ativo);
        Assert.False(MapaTV.Ligado);
        Assert.False(Licenca.Pode("preparacao"));
    }
}
