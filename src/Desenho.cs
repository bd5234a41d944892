/*
 * Draws every picture the plugin shows straight into new textures, in the palette of its callers
 * (gold, cream, dark translucent): cards, soft shadows, the setup screen's frame and divider,
 * glyphs stroked on a 24×24 grid, the golden start arrow, the eye icon, and the game's token
 * pictures cut to a disc. Shapes are signed distances in pixels, negative inside, so every edge is
 * smoothed over one pixel.
 */
using System;
using UnityEngine;

namespace JiMEFerramentas
{
    public static class Desenho
    {
        public static Color Hex(string html, float alfa = 1f)
        {
            int v = Convert.ToInt32(html.TrimStart('#'), 16);
            return new Color((v >> 16 & 255) / 255f, (v >> 8 & 255) / 255f, (v & 255) / 255f, alfa);
        }

        /// <summary>
        /// A rounded card with that fill and a border of that width inside its edge. The footer
        /// note's card has a clear fill, so its border is dashed (tracejada) to read as a note.
        /// </summary>
        public static Texture Cartao(int w, int h, float raio, Color fundo, Color borda, float espessura, bool tracejada)
        {
            return Pintar("Cartao", w, h, (x, y) =>
            {
                float d = Caixa(x, y, w, h, raio);
                bool vao = tracejada && ((int)(x / 6f) + (int)(y / 6f)) % 2 == 1;   // os vãos do tracejado
                float borda01 = espessura > 0f && !vao ? Mathf.Clamp01(d + espessura + 0.5f) : 0f;
                return ComAlfa(Color.Lerp(fundo, borda, borda01), Cobre(d));
            });
        }

        /// <summary>A dark shadow of the box set in by desfoque, whose alpha fades out over desfoque pixels.</summary>
        public static Texture Sombra(int w, int h, int raio, int desfoque)
        {
            return Pintar("Sombra", w, h, (x, y) =>
            {
                float a = 1f - Mathf.Clamp01(Caixa(x, y, w, h, raio, desfoque) / desfoque);
                return new Color(0f, 0f, 0f, 0.6f * a * a);
            });
        }

        /// <summary>The setup screen's frame: dark translucent, a gold border and a fine gold line inside it.</summary>
        public static Texture Quadro(int w, int h)
        {
            Color fundo = new Color(0.05f, 0.045f, 0.03f, 0.94f), ouro = Hex("#9a7b4b");
            return Pintar("Quadro", w, h, (x, y) =>
            {
                float d = Caixa(x, y, w, h, 16f);
                var c = Color.Lerp(fundo, ouro, Mathf.Clamp01(d + 2.5f));
                c = Color.Lerp(c, ouro, 0.6f * Cobre(Mathf.Abs(Caixa(x, y, w, h, 10f, 10f)) - 0.5f));
                return ComAlfa(c, Cobre(d));
            });
        }

        /// <summary>A line that fades out toward both ends.</summary>
        public static Texture Divisoria(int w, int h, Color cor)
        {
            return Pintar("Divisoria", w, h, (x, y) =>
            {
                float m = Mathf.Abs(2f * x / w - 1f);   // 0 no meio, 1 nas pontas
                return ComAlfa(cor, 1f - m * m * m);
            });
        }

        /// <summary>
        /// Each polyline stroked espessura grid units wide with round ends, on a tamanho-pixel
        /// square; the points lie on a 24×24 grid whose y grows downward.
        /// </summary>
        public static Texture Tracos(string nome, int tamanho, Color cor, float espessura, Vector2[][] linhas)
        {
            float k = tamanho / 24f;
            return Pintar(nome, tamanho, tamanho, (x, y) =>
            {
                float px = x / k, py = 24f - y / k, d = float.MaxValue;
                foreach (var l in linhas)
                    for (int i = 0; i + 1 < l.Length; i++)
                    {
                        float dx = l[i + 1].x - l[i].x, dy = l[i + 1].y - l[i].y;
                        float t = Mathf.Clamp01(((px - l[i].x) * dx + (py - l[i].y) * dy) / Mathf.Max(1e-6f, dx * dx + dy * dy));
                        d = Mathf.Min(d, Distancia(px - l[i].x - t * dx, py - l[i].y - t * dy));
                    }
                return ComAlfa(cor, Cobre((d - espessura / 2f) * k));
            });
        }

        /// <summary>
        /// The game's picture cut to a disc of tamanho pixels, or null without a picture. The
        /// game's textures can't be read with GetPixels, so it is copied through a temporary
        /// RenderTexture first.
        /// </summary>
        public static Texture Circulo(Texture2D origem, int tamanho)
        {
            if (origem == null) return null;
            var rt = RenderTexture.GetTemporary(tamanho, tamanho);
            var antes = RenderTexture.active;
            Graphics.Blit(origem, rt);
            RenderTexture.active = rt;
            var disco = new Texture2D(tamanho, tamanho) { name = origem.name };
            disco.ReadPixels(new Rect(0, 0, tamanho, tamanho), 0, 0);
            RenderTexture.active = antes;
            RenderTexture.ReleaseTemporary(rt);
            var pixels = disco.GetPixels();
            float r = tamanho / 2f;
            for (int y = 0; y < tamanho; y++)
                for (int x = 0; x < tamanho; x++)
                    pixels[y * tamanho + x] = ComAlfa(pixels[y * tamanho + x], Cobre(Distancia(x + 0.5f - r, y + 0.5f - r) - r));
            disco.SetPixels(pixels);
            disco.Apply();
            return disco;
        }

        /// <summary>The golden arrow-shaped button: a rounded body whose right end is a point, lighter at the top.</summary>
        public static Texture Seta(int w, int h)
        {
            Color claro = Hex("#E2C98F"), escuro = Hex("#C9A86A"), borda = Hex("#9a7b4b");
            return Pintar("Seta", w, h, (x, y) =>
            {
                // a caixa de cantos redondos à esquerda, cortada em ponta à direita (45°)
                float d = Mathf.Max(Caixa(x, y, 2f * w, h, h / 4f), (Mathf.Abs(y - h / 2f) + x - w) * 0.7071f);
                var c = Color.Lerp(Color.Lerp(escuro, claro, y / h), borda, Mathf.Clamp01(d + 2.5f));
                return ComAlfa(c, Cobre(d));
            });
        }

        /// <summary>The eye icon: an almond outline and its pupil.</summary>
        public static Texture Olho(int tamanho, Color cor)
        {
            float c = tamanho / 2f, a = tamanho * 0.44f, b = tamanho * 0.26f;   // meia largura e meia altura do olho
            float raio = (a * a + b * b) / (2f * b), traco = tamanho / 16f;     // os dois arcos da amêndoa
            return Pintar("Olho", tamanho, tamanho, (x, y) =>
            {
                float amendoa = Mathf.Max(Distancia(x - c, y - c + raio - b), Distancia(x - c, y - c - raio + b)) - raio;
                float pupila = Distancia(x - c, y - c) - tamanho * 0.14f;
                return ComAlfa(cor, Mathf.Max(Cobre(Mathf.Abs(amendoa) - traco / 2f), Cobre(pupila)));
            });
        }

        // Uma textura nova, com a cor de cada pixel pelo seu centro (y a partir de baixo)
        private static Texture2D Pintar(string nome, int w, int h, Func<float, float, Color> cor)
        {
            var pixels = new Color[w * h];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    pixels[y * w + x] = cor(x + 0.5f, y + 0.5f);
            var t = new Texture2D(w, h) { name = nome };
            t.SetPixels(pixels);
            t.Apply();
            return t;
        }

        // Distância com sinal à caixa w×h de cantos redondos, recuada "recuo" pixels das bordas
        private static float Caixa(float x, float y, float w, float h, float raio, float recuo = 0f)
        {
            float mx = w / 2f - recuo, my = h / 2f - recuo;
            raio = Mathf.Min(raio, Mathf.Min(mx, my));
            float qx = Mathf.Abs(x - w / 2f) - mx + raio, qy = Mathf.Abs(y - h / 2f) - my + raio;
            return Distancia(Mathf.Max(qx, 0f), Mathf.Max(qy, 0f)) + Mathf.Min(Mathf.Max(qx, qy), 0f) - raio;
        }

        // Quanto do pixel fica dentro da forma
        private static float Cobre(float d) => Mathf.Clamp01(0.5f - d);

        private static Color ComAlfa(Color c, float a) => new Color(c.r, c.g, c.b, c.a * a);

        private static float Distancia(float x, float y) => Mathf.Sqrt(x * x + y * y);
    }
}
