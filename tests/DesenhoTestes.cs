/*
 * Checks the drawing helpers in Desenho, each of which builds a texture in code: rounded cards
 * with a solid or dashed border, a soft shadow, stroke icons, and a disc cut from a game texture
 * that cannot be read.
 */
using System.Linq;
using FFG.JIME;
using JiMEFerramentas;
using UnityEngine;
using Xunit;

public class DesenhoTestes
{
    /// <summary>
    /// GetPixels returns rows from the bottom up, so index y * width + x makes row 0 the bottom
    /// edge.
    /// </summary>
    static Color Pixel(Texture t, int x, int y) => ((Texture2D)t).GetPixels()[y * t.width + x];

    [Fact]
    public void CadaFiguraTemAFormaQueONomeDiz()
    {
        // The hex "#e2c98f" gives 226, 201 and 143 on the 0–255 scale, and the alpha argument is
        // kept as given.
        Assert.Equal(new Color(226 / 255f, 201 / 255f, 143 / 255f, 0.5f), Desenho.Hex("#e2c98f", 0.5f));

        Color fundo = new Color(1, 0, 0, 1), borda = new Color(0, 0, 1, 1);
        var cartao = Desenho.Cartao(40, 20, 8f, fundo, borda, 2f, false);
        // The corner pixel is cut away by the radius of 8, while the centre keeps the fill colour.
        Assert.Equal((0f, fundo), (Pixel(cartao, 0, 0).a, Pixel(cartao, 20, 10)));
        Assert.Equal(borda, Pixel(cartao, 20, 0));
        var nota = Desenho.Cartao(40, 20, 8f, Color.clear, borda, 1f, true);
        // Range(8, 24) covers x from 8 to 31, the straight part of the edge between the two
        // corners. A dashed border must show both gaps and dashes there.
        Assert.Contains(Enumerable.Range(8, 24), x => Pixel(nota, x, 0).a == 0f);
        Assert.Contains(Enumerable.Range(8, 24), x => Pixel(nota, x, 0).a == 1f);

        var sombra = Desenho.Sombra(60, 60, 26, 8);
        Assert.Equal(0.6f, Pixel(sombra, 30, 30).a, 4);
        Assert.Equal(0f, Pixel(sombra, 0, 0).a);

        // "cima": o bico da seta (12, 9 na grade de 24, y para baixo) fica na metade de cima da imagem.
        var cima = Desenho.Tracos("cima", 48, Color.white, 2f, new[] { new[] { new Vector2(6, 15), new Vector2(12, 9), new Vector2(18, 15) } });
        // Grid point (12, 9) doubles to (24, 18) from the top of the 48-pixel image. With
        // bottom-up rows that becomes row 48 − 18 = 30, which is opaque, while row 18 stays clear.
        Assert.Equal((1f, 0f), (Pixel(cima, 24, 30).a, Pixel(cima, 24, 18).a));

        Motor.Reiniciar();
        Jogo.Abrir();
        var ficha = Resources.FindObjectsOfTypeAll<Texture2D>().First(t => t.name == "Search-Token");
        // The token texture is not readable, so Circulo has to build the disc without calling
        // GetPixels on it.
        Assert.Throws<System.InvalidOperationException>(() => ficha.GetPixels());
        var disco = Desenho.Circulo(ficha, 92);
        Assert.Equal(new Color(0.6f, 0.55f, 0.45f, 1f), Pixel(disco, 46, 46));
        Assert.Equal(0f, Pixel(disco, 2, 2).a);
        Assert.Null(Desenho.Circulo(null, 92));
    }
}
