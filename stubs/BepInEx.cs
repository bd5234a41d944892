/*
 * Substituto do carregador de plug-ins (BepInEx): só o que o plug-in usa. O carregador registra o
 * PluginInfo (local da DLL e metadados) e cria o componente do plug-in num GameObject, como faz o
 * de verdade; o Awake roda ali mesmo. O log escreve no console e guarda as linhas em Registro; a
 * configuração lê e grava o arquivo .cfg do plug-in na pasta de configuração.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID; this.Name = Name; this.Version = new Version(Version);
        }
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata { get; internal set; }
        public string Location { get; internal set; }
    }

    public static class Paths
    {
        /// <summary>Pasta dos arquivos .cfg (no jogo: BepInEx/config).</summary>
        public static string ConfigPath = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var meta = GetType().GetCustomAttribute<BepInPlugin>();
            Bootstrap.Chainloader.PluginInfos.TryGetValue(meta.GUID, out var info);
            Info = info ?? new PluginInfo { Metadata = meta, Location = GetType().Assembly.Location };
            Logger = new ManualLogSource(meta.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, meta.GUID + ".cfg"));
        }

        public PluginInfo Info { get; }
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static readonly Dictionary<string, PluginInfo> PluginInfos = new Dictionary<string, PluginInfo>();

        /// <summary>Carrega o plug-in achado em <paramref name="local"/>: registra o seu PluginInfo e cria o componente em <paramref name="dono"/>.</summary>
        public static BaseUnityPlugin Carregar(Type tipo, string local, GameObject dono)
        {
            var meta = tipo.GetCustomAttribute<BepInPlugin>();
            PluginInfos[meta.GUID] = new PluginInfo { Metadata = meta, Location = local };
            return (BaseUnityPlugin)dono.AddComponent(tipo);
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        /// <summary>Toda linha escrita por qualquer fonte, na ordem (o console do carregador).</summary>
        public static readonly List<string> Registro = new List<string>();
        readonly string nome;
        public ManualLogSource(string nome) { this.nome = nome; }

        public void LogInfo(object m) => Escrever("Info   ", m);
        public void LogWarning(object m) => Escrever("Warning", m);
        public void LogError(object m) => Escrever("Error  ", m);

        void Escrever(string nivel, object m)
        {
            var linha = $"[{nivel}:{nome}] {m}";
            lock (Registro) Registro.Add(linha);
            Console.WriteLine(linha);
        }
    }
}

namespace BepInEx.Configuration
{
    /// <summary>O arquivo .cfg do plug-in: seções [Nome] e linhas "Chave = valor".</summary>
    public class ConfigFile
    {
        readonly string caminho;
        readonly Dictionary<string, string> valores = new Dictionary<string, string>();

        public ConfigFile(string caminho)
        {
            this.caminho = caminho;
            if (!File.Exists(caminho)) return;
            string secao = "";
            foreach (var linha in File.ReadAllLines(caminho))
            {
                var l = linha.Trim();
                if (l.StartsWith("[")) secao = l.Trim('[', ']');
                else if (!l.StartsWith("#") && l.Contains("="))
                    valores[secao + "." + l.Substring(0, l.IndexOf('=')).Trim()] = l.Substring(l.IndexOf('=') + 1).Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            if (!valores.TryGetValue(section + "." + key, out var texto))
            {
                // A entrada que falta vai para o arquivo com o valor padrão, para o jogador a editar.
                texto = Convert.ToString(defaultValue);
                valores[section + "." + key] = texto;
                Directory.CreateDirectory(Path.GetDirectoryName(caminho));
                File.AppendAllText(caminho, $"[{section}]\n# {description}\n{key} = {texto}\n\n");
            }
            return new ConfigEntry<T> { Value = (T)Convert.ChangeType(texto, typeof(T)) };
        }
    }

    public class ConfigEntry<T>
    {
        public T Value { get; set; }
    }
}
