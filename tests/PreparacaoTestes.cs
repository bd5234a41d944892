/*
 * Tests the setup screen shown before a Story adventure begins. Each test builds the same small
 * map with Aventura, advances frames, and checks that no setup step is recorded in PassosFeitos
 * until the player confirms. The tests cover four cases: the FerPreparacao screen listing tiles
 * and token counts, the game's message dialog carrying the same facts when there is no UIRoot,
 * Custom adventures going straight to setup, and many tiles splitting across pages.
 */
using System.Collections.Generic;
using System.Linq;
using FFG.JIME;
using HarmonyLib;
using UnityEngine;
using Xunit;
using T = FFG.JIME.Token3DManager.TokenTypes;

public class PreparacaoTestes
{
    /// <summary>
    /// Builds an encounter space whose map node carries the given token type and can also be dark.
    /// </summary>
    static Space Encontro(T tipo, bool escuro = false) => new Space { HasEncounter = true, HasDarkness = escuro, Node = new MapNode { Token3DType = tipo } };

    // Uma aventura no capítulo III cujo mapa tem 3 peças diferentes (e mais "extras"), 2 buscas, 1 elfo e 1 escuridão.
    static Adventure Aventura(AdventureTypes tipo, int extras = 0)
    {
        // Loads with a license, since without one the preparacao feature is refused.
        Cena.Carregar(licenciado: true);
        var mapa = new Map();
        // The Door, None and plain encounter spaces are there so the expected totals (2 search, 1
        // elf, 1 darkness, 4 in all) show that only those kinds are counted.
        Cena.Peca(mapa, "200A", 0, 0, Encontro(T.SearchToken), Encontro(T.ElfToken), new Space { HasDarkness = true }, null);
        Cena.Peca(mapa, "159A", 6, 0, Encontro(T.SearchToken), Encontro(T.DoorToken), Encontro(T.None), new Space { HasEncounter = true });
        Cena.Peca(mapa, "101B", 0, 6);
        // 159A is placed twice but listed once, and the screen labels 200A as INICIAL, giving
        // "200A, INICIAL, 101B, 159A".
        Cena.Peca(mapa, "159A", 6, 6);
        // Extra tiles are named 300B, 301B and so on, one per row in column 12.
        for (int i = 0; i < extras; i++) Cena.Peca(mapa, $"{300 + i}B", 12, i);
        Cena.Partida(mapa);
        Localization.Textos["AVENTURA_CERCO"] = "O Cerco";
        GameData.Game.SerializedGame.CompletedAdventureIds = new List<string> { "a", "b" };
        var aventura = new GameObject("Aventura").AddComponent<Adventure>();
        aventura.Type = tipo;
        aventura.Model = new AdventureModel { NameKey = "AVENTURA_CERCO" };
        aventura.Preparar();
        return aventura;
    }

    static readonly string[] Passos = { "tabuleiro", "herois", "fichas" };
    static List<string> Textos(Transform tela) => tela.GetComponentsInChildren<UILabel>().Select(l => l.text).ToList();
    static GameObject[] Botoes(Transform tela) => tela.GetComponentsInChildren<UIButton>().Select(b => b.gameObject).ToArray();

    [Fact]
    public void ATelaMostraOMapaEOJogoSoPreparaDepoisDoComecar()
    {
        var aventura = Aventura(AdventureTypes.Story);
        Cena.Quadros(40);
        var tela = Cena.Achar("FerPreparacao");
        Assert.Empty(aventura.PassosFeitos);
        // Harmony's Traverse reads the private flag to show the adventure is still held in setup
        // while the screen waits.
        Assert.True(Traverse.Create(aventura).Field("_isRunningSetup").GetValue<bool>());
        var textos = Textos(tela);
        Assert.Equal("O CERCO  ·  CAPÍTULO III", textos[0]);
        Assert.Equal(new[] { "200A", "INICIAL", "101B", "159A" }, Textos(tela.Find("Conteudo/Pecas")));
        int fichas = textos.IndexOf("FICHAS");
        // The seven labels after the FICHAS heading are the total, then name and count pairs.
        Assert.Equal(new[] { "4 no total", "Busca", "2", "Elfo", "1", "Escuridão", "1" }, textos.Skip(fichas + 1).Take(7));
        Assert.Contains(tela.GetComponentsInChildren<UITexture>(), t => t.mainTexture?.name == "Search-Token");

        // With only one page there are no paging buttons, so Começar is the only button.
        Cena.Clicar(Botoes(tela).Single());
        Cena.Quadros(5);
        Assert.Null(Cena.Achar("FerPreparacao"));
        Assert.Equal(Passos, aventura.PassosFeitos);
    }

    [Fact]
    public void SemATelaACaixaDoJogoMostraOsMesmosFatosEEspera()
    {
        var aventura = Aventura(AdventureTypes.Story);
        // Removing UIRoot stops the screen from being built, which forces the fallback to the
        // message dialog.
        Object.DestroyImmediate(Cena.Achar("UI Root").GetComponent<UIRoot>());
        Cena.Quadros(40);
        var caixa = UI_Game.Instance.MessageDialog;
        Assert.True(caixa.IsShowingMessage);
        Assert.Equal("[b]Preparação do cenário[/b]\n\nPeça inicial: [b]200A[/b]\nSepare também: 101B, 159A (3 peças no total)\n"
            + "Fichas: 2 busca, 1 elfo, 1 escuridão.\n\n[i]Inimigos e terreno aparecem durante a partida.[/i]", caixa.Texto.text);
        // Extra frames show that setup does not advance on its own while the dialog stays open.
        Cena.Quadros(10);
        Assert.Empty(aventura.PassosFeitos);
        Cena.Clicar(caixa.Botoes[0]);
        Cena.Quadros(5);
        Assert.False(caixa.IsShowingMessage);
        Assert.Equal(Passos, aventura.PassosFeitos);
    }

    [Fact]
    public void OutraAventuraSegueDireto()
    {
        var aventura = Aventura(AdventureTypes.Custom);
        Cena.Quadros(5);
        Assert.Equal(Passos, aventura.PassosFeitos);
        Assert.Null(Cena.Achar("FerPreparacao"));
    }

    [Fact]
    public void MuitasPecasVaoParaOutraPagina()
    {
        // 27 extras give 30 distinct tiles; page 1 ends at 320B, leaving six for page 2.
        Aventura(AdventureTypes.Story, extras: 27);
        Cena.Quadros(40);
        var tela = Cena.Achar("FerPreparacao");
        Assert.Contains("Página 1 de 2", Textos(tela));
        var botoes = Botoes(tela);   // anterior, próxima, Começar
        // Clicking previous on page 1 and then next twice still ends on "Página 2 de 2", so paging
        // stops at both ends.
        Cena.Clicar(botoes[0]);
        Cena.Clicar(botoes[1]);
        Cena.Clicar(botoes[1]);
        Cena.Quadros(1);
        Assert.Contains("Página 2 de 2", Textos(tela));
        Assert.Equal(new[] { "321B", "322B", "323B", "324B", "325B", "326B" }, Textos(tela.Find("Conteudo/Pecas")));
    }
}
