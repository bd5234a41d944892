/*
 * Checks the five TV rows that the plugin adds to the game's options page, after the game's
 * font-size row. Rows shown as a popup cycle through their choices, while rows with only arrows
 * step one place at a time and stop at the ends. Each choice is saved to PlayerPrefs. Showing the
 * page again refreshes the values without adding rows or a second scroll view. Clicking the value
 * of an arrow row steps towards the side that was clicked.
 */
using System.Linq;
using FFG.JIME;
using HarmonyLib;
using UnityEngine;
using Xunit;

public class OpcoesTestes
{
    /// <summary>
    /// The expected order of rows in the grid: the game's own font row first, then the five TV
    /// rows.
    /// </summary>
    static readonly string[] Linhas = { "FontSize", "OpcaoTVLigar", "OpcaoTVTela", "OpcaoTVEscala", "OpcaoTVPolegadas", "OpcaoTVZoom" };
    /// <summary>
    /// GridAllOptions is a private field of the options page, so it is read through Traverse.
    /// </summary>
    static Transform Grade => Traverse.Create(Jogo.PaginaOpcoes).Field("GridAllOptions").GetValue<UIGrid>().transform;
    static string Valor(string linha) => Grade.Find(linha + "/Popup/Value").GetComponent<UILabel>().text;
    static void Seta(string linha, string lado) => Cena.Clicar(Grade.Find(linha + "/" + lado).gameObject);

    [Fact]
    public void CincoLinhasDaTVQueGuardamAsEscolhasNumaListaRolavel()
    {
        Cena.Carregar(licenciado: true);
        Jogo.PaginaOpcoes.Show();
        Assert.Equal(Linhas, Grade.Cast<Transform>().Select(t => t.name));
        Assert.Equal(new[] { "Tamanho da fonte", "Mapa na TV", "Tela da TV", "Escala na TV", "Tamanho da TV", "Zoom na TV" },
            Linhas.Select(l => Grade.Find(l + "/Title").GetComponent<UILabel>().text));
        // Skip(1) leaves out the game's font row; these values are the defaults when no pref is
        // saved.
        Assert.Equal(new[] { "Desligado", "Monitor 2", "Tamanho real", "42\"", "100%" }, Linhas.Skip(1).Select(Valor));

        // Com popup: um clique passa à próxima escolha, e volta ao começo.
        Seta("OpcaoTVLigar", "Right");
        // The on/off row saves an int, while zoom and TV size save their shown text as a string.
        Assert.Equal(("Ligado", 1), (Valor("OpcaoTVLigar"), PlayerPrefs.GetInt("FER_TV_LIGADO", -1)));
        Seta("OpcaoTVLigar", "Left");
        Assert.Equal(("Desligado", 0), (Valor("OpcaoTVLigar"), PlayerPrefs.GetInt("FER_TV_LIGADO", -1)));
        // Só setas: anda uma casa para cada lado, sem dar a volta.
        Seta("OpcaoTVZoom", "Left");
        Assert.Equal(("90%", "90%"), (Valor("OpcaoTVZoom"), PlayerPrefs.GetString("FER_TV_ZOOM", "")));
        for (int i = 0; i < 4; i++) Seta("OpcaoTVZoom", "Left");
        // Five clicks to the left from 100% go 90, 80, 70, 70, 70, so 70% is the lowest choice.
        Assert.Equal("70%", PlayerPrefs.GetString("FER_TV_ZOOM", ""));
        Seta("OpcaoTVPolegadas", "Right");
        Assert.Equal("43\"", PlayerPrefs.GetString("FER_TV_POLEGADAS", ""));

        var rolagem = Grade.parent;
        Assert.Equal("RolagemOpcoes", rolagem.name);
        // The grid sits in a soft-clipped panel, and the scroll view is tied to a scrollbar next
        // to that panel.
        Assert.Equal(UIDrawCall.Clipping.SoftClip, rolagem.GetComponent<UIPanel>().clipping);
        Assert.Same(rolagem.parent.Find("BarraRolagem").GetComponent<UIScrollBar>(), rolagem.GetComponent<UIScrollView>().verticalScrollBar);
    }

    [Fact]
    public void OutroShowSoAtualizaEALinhaDoJogoSegueComoEra()
    {
        Cena.Carregar(licenciado: true);
        Jogo.PaginaOpcoes.Show();
        // Pôr o valor mostrado não conta como escolha do jogador.
        Assert.Equal(-1, PlayerPrefs.GetInt("FER_TV_LIGADO", -1));
        // Changing the zoom in code must appear in the row on the next Show.
        JiMEFerramentas.MapaTV.DefinirZoom("150%");
        Jogo.PaginaOpcoes.Show();
        Cena.Quadros(3);
        Assert.Equal(Linhas, Grade.Cast<Transform>().Select(t => t.name));
        Assert.Equal("150%", Valor("OpcaoTVZoom"));
        Assert.Single(Resources.FindObjectsOfTypeAll<UIScrollView>());

        // The game's own row still works, and changing it does not rewrite the TV zoom pref.
        Seta("FontSize", "Right");
        Assert.Equal("Grande", Valor("FontSize"));
        Assert.Equal("150%", PlayerPrefs.GetString("FER_TV_ZOOM", ""));
    }

    [Fact]
    public void UmCliqueNoValorDaLinhaDeSetasAndaParaOLadoClicado()
    {
        Cena.Carregar(licenciado: true);
        Jogo.PaginaOpcoes.Show();
        var alvo = Grade.Find("OpcaoTVPolegadas/Popup");
        UICamera.currentCamera = Cena.Achar("Camera").GetComponent<Camera>();
        // The value's position is shifted by half the screen to give screen coordinates, and the
        // click is placed 30 pixels left or right of that point.
        float x = alvo.position.x + Screen.width / 2f, y = alvo.position.y + Screen.height / 2f;
        UICamera.lastEventPosition = new Vector2(x - 30, y);
        Cena.Clicar(alvo.gameObject);
        // A click left of centre steps back from 42" to 40". The two clicks right of centre then
        // go 40" → 42" → 43".
        Assert.Equal("40\"", Valor("OpcaoTVPolegadas"));
        UICamera.lastEventPosition = new Vector2(x + 30, y);
        Cena.Clicar(alvo.gameObject);
        Cena.Clicar(alvo.gameObject);
        Assert.Equal("43\"", PlayerPrefs.GetString("FER_TV_POLEGADAS", ""));
        // UICamera.currentCamera is static, so it is cleared to keep this setting out of later
        // tests.
        UICamera.currentCamera = null;
    }
}
