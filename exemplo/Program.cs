/*
 * The host example: it does the part of the plugin loader and of the game, and no more. It starts
 * the stand-in cloud service on 127.0.0.1, points the plugin's settings at it, opens the stand-in
 * game, loads the plugin from the plugins folder of a temporary game folder as the loader does,
 * and runs the game's frames for a few seconds so the plugin's coroutines run. The plugin's log
 * prints as it goes. An optional argument names a folder whose build the service publishes.
 */
using System;
using System.IO;
using System.Threading;
using BepInEx;
using BepInEx.Bootstrap;
using FFG.JIME;
using JiMEFerramentas;
using UnityEngine;

var jogo = Path.Combine(Path.GetTempPath(), "jime-exemplo");
if (Directory.Exists(jogo)) Directory.Delete(jogo, true);
var dll = Path.Combine(Directory.CreateDirectory(Path.Combine(jogo, "BepInEx", "plugins")).FullName, "JiMEFerramentas.dll");
File.Copy(typeof(Plugin).Assembly.Location, dll);
// A licença do jogador fica na pasta do plug-in; o serviço substituto recusa qualquer uma.
File.WriteAllText(Path.Combine(Path.GetDirectoryName(dll), "ferramentas.licenca"), "sem licenca (exemplo)");

using var nuvem = new NuvemLocal(args.Length > 0 ? Path.GetFullPath(args[0]) : Path.Combine(jogo, "publicada"));
Paths.ConfigPath = Directory.CreateDirectory(Path.Combine(jogo, "BepInEx", "config")).FullName;
File.WriteAllText(Path.Combine(Paths.ConfigPath, "exemplo.jime.ferramentas.cfg"), $"[Nuvem]\nUrl = {nuvem.Url}\nChave = exemplo\n");

Console.WriteLine($"[exemplo] nuvem em {nuvem.Url}; plug-in em {dll}");
Jogo.Abrir();
Chainloader.Carregar(typeof(Plugin), dll, new GameObject("BepInEx_Manager"));
for (int i = 0; i < 180; i++)
{
    Motor.Quadro();
    Thread.Sleep(10);
}

var caixa = UI_Game.Instance.MessageDialog;
if (caixa.IsShowingMessage)
    Console.WriteLine($"[exemplo] o jogo mostra: {caixa.Texto.text} [{caixa.Botoes[0].GetComponentInChildren<UILabel>(true).text}] [{caixa.Botoes[1].GetComponentInChildren<UILabel>(true).text}]");
