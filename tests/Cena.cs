/*
 * Test helpers: each test opens the stand-in game, starts the stand-in cloud service and loads the
 * plugin from a temporary plugins folder as the loader does, then runs frames. A test that needs a
 * licensed plugin sets Licenca's state here, by code among the tests alone.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Logging;
using FFG.JIME;
using HarmonyLib;
using JiMEComum;
using JiMEFerramentas;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Cena
{
    static NuvemLocal nuvem;
    public static string Pasta, Dll;

    /// <summary>Abre o jogo e carrega o plug-in; licenciado põe a licença ativa logo depois da consulta.</summary>
    public static Plugin Carregar(bool licenciado = false, bool comLicenca = true, string publicada = null, string local = "")
    {
        Motor.Reiniciar();
        new Harmony("testes").UnpatchAll();
        ManualLogSource.Registro.Clear();
        Display.displays = new[] { Display.displays[0], new Display(3840, 2160) };
        Pasta = Directory.CreateTempSubdirectory("jime-").FullName;
        Dll = Path.Combine(Pasta, "JiMEFerramentas.dll");
        File.Copy(typeof(Plugin).Assembly.Location, Dll);
        if (comLicenca) File.WriteAllText(Path.Combine(Pasta, "ferramentas.licenca"), "licenca do jogador");
        nuvem?.Dispose();
        nuvem = new NuvemLocal(publicada ?? Path.Combine(Pasta, "publicada"));
        Paths.ConfigPath = Pasta;
        File.WriteAllText(Path.Combine(Pasta, "exemplo.jime.ferramentas.cfg"), $"[Nuvem]\nUrl = {nuvem.Url}\nChave = testes\n");
        Jogo.Abrir();
        if (licenciado)
            new Harmony("testes").Patch(AccessTools.Method(typeof(Licenca), nameof(Licenca.Iniciar)), postfix: new HarmonyMethod(typeof(Cena), nameof(Licenciar)));
        return (Plugin)Chainloader.Carregar(typeof(Plugin), local == "" ? Dll : local, new GameObject("BepInEx_Manager"));
    }

    static void Licenciar()
    {
        typeof(Licenca).GetProperty(nameof(Licenca.Ativo)).SetValue(null, true);
        AccessTools.Field(typeof(Licenca), "recursos").SetValue(null, new HashSet<string> { "mapa_tv", "preparacao" });
    }

    public static void Quadros(int n, float dt = 1f / 60f)
    {
        for (int i = 0; i < n; i++) Motor.Quadro(dt);
    }

    /// <summary>Roda quadros até a condição valer (o trabalho em segundo plano tem até 10 s).</summary>
    public static void Ate(Func<bool> condicao)
    {
        for (var fim = DateTime.Now.AddSeconds(10); !condicao(); Thread.Sleep(5))
        {
            Assert.True(DateTime.Now < fim, "a condição não chegou a valer");
            Motor.Quadro();
        }
    }

    public static bool NoLog(string trecho) => ManualLogSource.Registro.Any(l => l.Contains(trecho));

    public static void Clicar(GameObject alvo) => UICamera.Clicar(alvo);

    public static Transform Achar(string nome) =>
        Resources.FindObjectsOfTypeAll<Transform>().FirstOrDefault(t => t.name == nome && t.gameObject.activeInHierarchy);

    /// <summary>Uma peça do mapa em (x, z), com um hexágono no meio e o modelo 4×4; a primeira é a peça inicial.</summary>
    public static Tile Peca(Map mapa, string id, float x, float z, params Space[] espacos)
    {
        if (mapa.Sections.Count == 0) mapa.Sections.Add(new MapSection());
        var go = new GameObject("Tile " + id);
        go.transform.localPosition = new Vector3(x, 0, z);
        var peca = go.AddComponent<Tile>();
        peca.Model = new TileModel { Id = id + " / Cerco / Adventures", Image = new TileImage { Asset = new Texture2D(8, 8) } };
        peca.Spaces.AddRange(espacos);
        var hex = new GameObject("Hex");
        hex.transform.SetParent(go.transform, false);
        peca.Hexes = new[] { hex.AddComponent<Hex>() };
        var modelo = new GameObject("Modelo");
        modelo.transform.SetParent(go.transform, false);
        modelo.AddComponent<Renderer>().bounds = new Bounds(go.transform.position, new Vector3(4, 0.2f, 4));
        mapa.Sections[0].Tiles.Add(peca);
        if (mapa.StartTile == null) mapa.StartTile = peca;
        return peca;
    }

    /// <summary>A partida começa no mapa, com a câmera do jogo no alto, olhando a peça inicial.</summary>
    public static void Partida(Map mapa)
    {
        GameController.Instance.GameMap = mapa;
        LevelLoader.CurrentScene = Scene.GameMap;
        var camera = Achar("Main Camera");
        camera.SetPositionAndRotation(new Vector3(0, 30, -20), Quaternion.LookRotation(new Vector3(0, -30, 20), Vector3.up));
    }
}
