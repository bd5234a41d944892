/*
 * Checks the map view that the plugin draws on a second display. In real scale, the camera is
 * sized so a hexagon has its physical size on the TV, and the view pans one hexagon per arrow. In
 * whole-map mode, the view is fitted to the visible tiles. The camera goes blank outside the map
 * screen, can move to another display, and turns off on request.
 */
using System.Linq;
using FFG.JIME;
using JiMEFerramentas;
using UnityEngine;
using Xunit;

public class MapaTVTestes
{
    static Camera CameraTV => Cena.Achar("FerCameraTV").GetComponent<Camera>();
    /// <summary>
    /// Buttons are the objects with a BoxCollider under the named root, in hierarchy order.
    /// </summary>
    static GameObject[] Botoes(string raiz) => Cena.Achar(raiz).GetComponentsInChildren<BoxCollider>().Select(c => c.gameObject).ToArray();

    static void Perto(Vector3 esperado, Vector3 real) => Assert.True((esperado - real).magnitude < 0.01f, $"{esperado} != {real}");

    /// <summary>
    /// The pref is set to on before the match starts, and one frame lets the plugin build the TV
    /// camera.
    /// </summary>
    static void Ligar(Map mapa)
    {
        Cena.Carregar(licenciado: true);
        PlayerPrefs.SetInt("FER_TV_LIGADO", 1);
        Cena.Partida(mapa);
        Cena.Quadros(1);
    }

    [Fact]
    public void NaEscalaRealOHexagonoTemSeuTamanhoEAVistaAndaPorHexagonos()
    {
        var mapa = new Map();
        Ligar(mapa);
        Cena.Peca(mapa, "200A", 0, 0);
        Cena.Quadros(1);
        // Display index 1 is the second monitor that Cena.Carregar adds, at 3840×2160.
        Assert.Equal(1, CameraTV.targetDisplay);
        Assert.True(Display.displays[1].active);
        Assert.Equal(0x7f, CameraTV.cullingMask);
        Perto(new Vector3(0, 500, 0), CameraTV.transform.position);
        Perto(new Vector3(0, -1, 0), CameraTV.transform.rotation * Vector3.forward);
        // Uma TV de 42" em 16:9 tem 52,3 cm de altura; o hexágono (√3 no jogo) mede 3,74 cm.
        float real = 42f * 2.54f / Mathf.Sqrt(1f + 256f / 81f) * Mathf.Sqrt(3f) / 3.74f / 2f * 1.02f;
        Assert.Equal(real, CameraTV.orthographicSize, 3);

        // The key zooms in by 10%, so the size shrinks from real to real / 1.1.
        Input.Apertar(KeyCode.Equals);
        Cena.Quadros(1);
        Assert.Equal(real / 1.1f, CameraTV.orthographicSize, 3);
        var zoom = Botoes("Conteudo");
        Cena.Clicar(zoom[0]);
        // Two clicks on the first zoom button step 110% down to 90%, which gives a size of real /
        // 0.9.
        Cena.Clicar(zoom[0]);
        Cena.Quadros(1);
        Assert.Equal("TV 90%", Cena.Achar("Rotulo").GetComponent<UILabel>().text);
        Assert.Equal(real / 0.9f, CameraTV.orthographicSize, 3);
        // Twenty clicks would pass far beyond 200%, but the zoom stops there.
        for (int i = 0; i < 20; i++) Cena.Clicar(zoom[1]);
        Assert.Equal("200%", MapaTV.ZoomTexto);

        var setas = Botoes("Setas");   // cima, baixo, esquerda, direita, centro
        Cena.Clicar(setas[3]);
        Cena.Clicar(setas[0]);
        Cena.Quadros(1);
        // Right moves x by √3 and up moves z by √3, which is one hexagon each, the same size as in
        // the real-scale trace.
        Perto(new Vector3(Mathf.Sqrt(3f), 500, Mathf.Sqrt(3f)), CameraTV.transform.position);
        Cena.Clicar(setas[4]);
        Cena.Quadros(1);
        Perto(new Vector3(0, 500, 0), CameraTV.transform.position);
    }

    [Fact]
    public void MapaInteiroMedeAsPecasVisiveisEForaDoMapaATVApaga()
    {
        var mapa = new Map();
        Ligar(mapa);
        Cena.Peca(mapa, "200A", 0, 0);
        Cena.Peca(mapa, "101B", 6, 0);
        Cena.Peca(mapa, "159A", 0, 6);
        // The hidden tile at (30, 30) must not widen the fitted area.
        Cena.Peca(mapa, "300A", 30, 30).IsVisible = false;
        MapaTV.DefinirReal(false);
        Cena.Quadros(1);
        Assert.Null(Cena.Achar("Setas"));
        Cena.Quadros(180);
        // The three visible 4×4 tiles span −2 to 8 on both axes, so the centre is (3, 3) and the
        // half height is 5 times the 1.06 margin. 180 frames give the camera time to settle.
        Perto(new Vector3(3, 500, 3), CameraTV.transform.position);
        Assert.Equal(5f * 1.06f, CameraTV.orthographicSize, 2);

        LevelLoader.CurrentScene = Scene.MainMenu;
        Cena.Quadros(1);
        // Leaving the map screen sets the culling mask to 0, so the TV shows nothing, and the zoom
        // panel is removed.
        Assert.Equal(0, CameraTV.cullingMask);
        Assert.Null(Cena.Achar("FerZoomTV"));
        LevelLoader.CurrentScene = Scene.GameMap;
        // After returning to the map, 31 frames are enough for the view to come back.
        Cena.Quadros(31);
        Assert.Equal(0x7f, CameraTV.cullingMask);

        Display.displays = Display.displays.Append(new Display(1920, 1080)).ToArray();
        // Choosing display 2 both targets it and activates it, here on the third display just
        // added.
        MapaTV.DefinirTela(2);
        Assert.Equal(2, CameraTV.targetDisplay);
        Assert.True(Display.displays[2].active);
        MapaTV.DefinirLigado(false);
        Cena.Quadros(1);
        Assert.Equal(0, CameraTV.cullingMask);
    }
}
