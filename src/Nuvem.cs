/*
 * Reads the address and key of the cloud service (licences and published builds) from the
 * plugin's settings, the loader's config file of this plugin, so a setting can point the plugin at
 * any server. Iniciar runs first in Plugin.Awake; Licenca and Atualizacao read Url and Chave.
 */
namespace JiMEFerramentas
{
    public static class Nuvem
    {
        /// <summary>Always ends with a slash, so the service's paths are appended directly.</summary>
        public static string Url { get; private set; }
        public static string Chave { get; private set; }

        public static void Iniciar()
        {
            var config = Plugin.Instancia.Config;
            Url = config.Bind("Nuvem", "Url", "https://nuvem.example.net/jime/", "Endereço do serviço de licenças e versões").Value;
            Chave = config.Bind("Nuvem", "Chave", "", "Chave de acesso ao serviço").Value;
            if (!Url.EndsWith("/")) Url += "/";
        }
    }
}
