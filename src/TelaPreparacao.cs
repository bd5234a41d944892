/*
 * Builds the scenario setup screen as NGUI widgets under the UIRoot that holds the game's message
 * dialog, scaled to fit the screen from a 1920×1080 design. Criar wraps Montar so that a
 * half-built tree is destroyed before the exception is rethrown. Montar lays out the title, a
 * paged grid of map tiles, token cards by type, a footer note and the start button wired to the
 * caller's callback. A local recompor function redraws the grid on every page change. Img and
 * Texto create every widget and share the static prof counter, so draw order follows creation
 * order; raizObj, garamond and modeloTexto are set for each build and read by those helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace JiMEFerramentas
{
    /// <summary>
    /// Tela de preparação do cenário, montada sobre a UIRoot do diálogo de mensagem do jogo: um quadro central com o
    /// título pequeno em caixa alta, o nome da tela, uma linha, as peças do mapa numa grade com páginas, as fichas
    /// por tipo, um aviso no pé e o botão "Começar", que fecha a tela.
    /// </summary>
    static class TelaPreparacao
    {
        // Cores da paleta do jogo: o ouro, o creme e o apagado dos textos; o escuro do selo da peça inicial.
        static readonly Color Ouro = Desenho.Hex("#E2C98F");
        static readonly Color OuroForte = Desenho.Hex("#C9A86A");
        static readonly Color Creme = Desenho.Hex("#EFE4C8");
        static readonly Color Apagado = Desenho.Hex("#CDBF9E");
        static readonly Color Escuro = Desenho.Hex("#1b150b");
        static readonly Color TextoBotao = Desenho.Hex("#F6EBD2");
        // Os cartões só escurecem o que está atrás, com a borda dourada translúcida; o da peça inicial tem fundo dourado claro.
        static readonly Color FundoCartao = new Color(0.039215688f, 0.047058824f, 0.03137255f, 0.38f);
        static readonly Color BordaCartao = new Color(0.6039216f, 0.48235294f, 0.29411766f, 0.45f);
        static readonly Color FundoInicial = new Color(0.7882353f, 0.65882355f, 0.41568628f, 0.16f);

        /// <summary>
        /// Frame width and height in design units. Positions are offsets from the frame's centre,
        /// so the left edge is at -L/2 and the top edge at A/2.
        /// </summary>
        const int L = 1560, A = 900;
        /// <summary>
        /// Depth counter shared by Img and Texto. Each new widget takes the next value and draws
        /// over all earlier ones; Montar resets it to 0 for each build.
        /// </summary>
        static int prof;
        // A letra do quadro: a Garamond do jogo; não a havendo, a do maior texto do diálogo de mensagem.
        static Font garamond;
        static UILabel modeloTexto;

        /// <summary>
        /// Root of the screen being built. The helpers copy its layer to every widget, and Criar
        /// destroys it if building fails.
        /// </summary>
        static GameObject raizObj;

        /// <summary>Monta a tela; chama <paramref name="fechou"/> ao clicar em "Começar".</summary>
        public static GameObject Criar(Preparacao.Dados d, Action fechou)
        {
            // Cleared first so the catch destroys only a root created by this call, never one
            // returned by an earlier successful build.
            raizObj = null;
            // Any failure in Montar destroys the partial tree and rethrows, so the caller gets the
            // error and nothing is left on screen.
            try { return Montar(d, fechou); }
            catch { if (raizObj != null) UnityEngine.Object.Destroy(raizObj); raizObj = null; throw; }
        }

        static GameObject Montar(Preparacao.Dados d, Action fechou)
        {
            var mensagem = SingletonBehaviour<FFG.JIME.UI_Game>.Instance.MessageDialog;
            // Prefers the UIRoot above the message dialog, then the first registered one. With
            // neither, the build stops before any object is created.
            var raiz = NGUITools.FindInParents<UIRoot>(mensagem.gameObject) ?? (UIRoot.list.Count > 0 ? UIRoot.list[0] : null);
            if (raiz == null) throw new Exception("sem UIRoot");

            // Searches every loaded font, including ones not in use, for a name starting with the
            // game's Garamond name.
            garamond = Resources.FindObjectsOfTypeAll<Font>().FirstOrDefault(f => f.name.StartsWith("AGaramondPro"));
            // Fallback font source: the dialog's largest label by area, inactive labels included.
            // The build stops only if both are missing, because Texto needs one of them.
            modeloTexto = mensagem.GetComponentsInChildren<UILabel>(true).OrderByDescending(l => l.width * l.height).FirstOrDefault();
            if (garamond == null && modeloTexto == null) throw new Exception("sem fonte");

            raizObj = new GameObject("FerPreparacao") { layer = raiz.gameObject.layer };
            raizObj.transform.SetParent(raiz.transform, false);
            var panel = raizObj.AddComponent<UIPanel>();
            // Puts the panel above every existing panel: depth 10 over the highest and
            // sortingOrder 1 over the highest. With no panels, it uses 1000 and 0.
            panel.depth = UIPanel.list.Count > 0 ? UIPanel.list.Max(p => p.depth) + 10 : 1000;
            panel.sortingOrder = UIPanel.list.Count > 0 ? UIPanel.list.Max(p => p.sortingOrder) + 1 : 0;

            prof = 0;
            // Um fundo escuro que cobre a tela toda e apanha os cliques; o conteúdo escala a partir de 1920×1080.
            float H = raiz.activeHeight, W = H * Screen.width / Mathf.Max(1f, Screen.height);
            // Width follows the screen's aspect ratio at the root's active height; for example,
            // height 1080 on a 2560×1080 screen gives W 2560. The backdrop is 200 units larger
            // each way so no edge shows, and its collider takes clicks meant for the game behind.
            NGUITools.AddWidgetCollider(Img(raizObj.transform, Texture2D.whiteTexture, W + 200, H + 200, Vector2.zero, new Color(0.03f, 0.035f, 0.025f, 0.86f)).gameObject);

            var conteudo = new GameObject("Conteudo") { layer = raizObj.layer };
            conteudo.transform.SetParent(raizObj.transform, false);
            // Uniform scale that fits the 1920×1080 design inside W×H. With W 2560 and H 1080 the
            // scale is min(1.33, 1) = 1, so the design keeps its height and gets side space.
            conteudo.transform.localScale = Vector3.one * Mathf.Min(W / 1920f, H / 1080f);
            var tela = conteudo.transform;

            // O quadro central sobre a sua sombra.
            Img(tela, Desenho.Sombra(L + 140, A + 140, 10, 60), L + 140, A + 140, new Vector2(0, -24), null);
            Img(tela, Desenho.Quadro(L + 20, A + 20), L + 20, A + 20, Vector2.zero, null);

            // O quadro por dentro: o título, o nome, a linha, as colunas e o botão.
            float top = A / 2 - 44;
            // A null title becomes an empty label instead of failing.
            Texto(tela, (d.Titulo ?? "").ToUpperInvariant(), 18, OuroForte, new Vector2(0, top - 11), L - 260, NGUIText.Alignment.Center, true, false, 4, false, false);
            Texto(tela, "Preparação do cenário", 58, Creme, new Vector2(0, top - 58), L - 260, NGUIText.Alignment.Center, false, false, 0, true);
            Img(tela, Desenho.Divisoria(L - 128, 2, Desenho.Hex("#9a7b4b")), L - 128, 2, new Vector2(0, top - 112), null);

            // painelBase is the y of the bottom of both columns. The footer note, the page buttons
            // and the grid's lower bound are all measured up from it.
            const int margem = 64, divisoria = 44, painelBase = -318;
            float xEsq = -L / 2 + margem;
            // The tiles take two thirds of the inner width after margins and the gap: (1560 - 128
            // - 44) × 2/3 ≈ 925.3.
            float largPecas = (L - margem * 2 - divisoria) * 2f / 3f;
            float topo = top - 136;

            // As peças à esquerda; as fichas e o aviso à direita.
            float topoGrade = topo - 46;
            float xDados = xEsq + largPecas + divisoria;
            // The tokens get the rest: xDados ≈ -716 + 925.3 + 44 = 253.3, so the width is 716 -
            // 253.3 ≈ 462.7.
            float larguraDados = L / 2 - margem - xDados;

            // Colunas e linhas conforme o número de peças; o que não cabe vai para outras páginas.
            int quantas = d.Pecas.Count;
            // Four columns up to 8 tiles, five up to 15, and above that a third of the count
            // (capped at 24), rounded up and clamped to 6–8. For example, 20 tiles give ceil(20/3)
            // = 7 columns and 3 rows, so 21 fit on one page.
            int colunas = quantas <= 8 ? 4 : quantas <= 15 ? 5 : Mathf.Clamp(Mathf.CeilToInt(Mathf.Min(quantas, 24) / 3f), 6, 8);
            int linhas = quantas <= 4 ? 1 : quantas <= 8 ? 2 : 3;
            int porPagina = colunas * linhas;
            // For example, 30 tiles give 8 columns × 3 rows = 24 per page, so 2 pages. With no
            // tiles, pages is 0, no page buttons appear and the grid stays empty.
            int paginas = Mathf.CeilToInt((float)quantas / porPagina);

            Texto(tela, "PEÇAS DO MAPA", 26, Ouro, new Vector2(xEsq + largPecas / 2, topo - 16), largPecas, NGUIText.Alignment.Left, true, false, 2);
            // Uses the same position and width as the heading but right-aligned, so the two sit at
            // opposite ends of one line.
            Texto(tela, d.Pecas.Count + " peças", 21, Apagado, new Vector2(xEsq + largPecas / 2, topo - 16), largPecas, NGUIText.Alignment.Right);
            var grade = new GameObject("Pecas") { layer = raizObj.layer };
            grade.transform.SetParent(tela, false);

            // Os botões de passar de página, na parte de baixo das peças; a grade guarda o espaço deles.
            int pagina = 0;
            UILabel textoPagina = null;
            // With more than one page, the grid's lower bound rises 62 units to leave room for the
            // buttons.
            int gradeBase = painelBase + (paginas > 1 ? 62 : 0);
            if (paginas > 1)
            {
                float yBotoes = painelBase + 24;
                float centroX = xEsq + largPecas / 2;
                textoPagina = Texto(tela, "", 21, Apagado, new Vector2(centroX, yBotoes), 260, NGUIText.Alignment.Center);
                // Both buttons ignore clicks that would go past the first or last page.
                BotaoRedondo(tela, new Vector2(centroX - 140, yBotoes), false, () => { if (pagina > 0) { pagina--; recompor(); } });
                BotaoRedondo(tela, new Vector2(centroX + 140, yBotoes), true, () => { if (pagina < paginas - 1) { pagina++; recompor(); } });
            }

            // Destroys the grid's children, then draws the current page's tiles and updates the
            // page label.
            void recompor()
            {
                for (int i = grade.transform.childCount - 1; i >= 0; i--) UnityEngine.Object.Destroy(grade.transform.GetChild(i).gameObject);
                float larg = (largPecas - 10f * (colunas - 1)) / colunas;
                // Card height is 1.25 times the width, shrunk to fit the rows. With 7 columns:
                // width (925.3 - 60) / 7 ≈ 123.6 and 1.25× ≈ 154.5; the space is (224 + 318 - 20)
                // / 3 = 174, so the height stays 154.5.
                float alt = Mathf.Min(larg * 1.25f, (topoGrade - gradeBase - 10f * (linhas - 1)) / linhas);
                int fonte = colunas >= 7 ? 16 : 18;                // os cartões estreitam conforme o número de peças
                // i counts within the page, so i % colunas gives the column and i / colunas gives
                // the row.
                foreach (var (peça, i) in d.Pecas.Skip(pagina * porPagina).Take(porPagina).Select((p, i) => (p, i)))
                {
                    var centro = new Vector2(xEsq + larg / 2 + (i % colunas) * (larg + 10), topoGrade - alt / 2 - (i / colunas) * (alt + 10));
                    var g = grade.transform;
                    int LARG = Mathf.RoundToInt(larg), ALT = Mathf.RoundToInt(alt);
                    // The glow is drawn before the card so the card covers its centre.
                    if (peça.Inicial) Img(g, Desenho.Sombra(LARG + 40, ALT + 40, 10, 20), LARG + 40, ALT + 40, centro, new Color(0.79f, 0.66f, 0.42f, 0.3f));
                    // Os cartões translúcidos; o da peça inicial em fundo claro e borda dourada mais grossa.
                    Img(g, peça.Inicial ? Desenho.Cartao(LARG, ALT, 10f, FundoInicial, OuroForte, 2f, false) : Desenho.Cartao(LARG, ALT, 10f, FundoCartao, BordaCartao, 1f, false), LARG, ALT, centro);
                    // For example, 154.5 - 22 - 16 - 16 = 100.5 with font 16. The image is then
                    // min(111.6, 100.5) = 100.5 square.
                    float hImagem = alt - 22 - fonte - 16;               // a altura que sobra no cartão acima do código
                    float imagem = Mathf.Min(larg - 12, hImagem);        // a imagem é quadrada, pra sempre caber no cartão
                    if (peça.Imagem != null) Img(g, peça.Imagem, imagem, imagem, centro + new Vector2(0, alt / 2 - 22 - hImagem / 2));
                    Texto(g, peça.Codigo, fonte, Creme, centro + new Vector2(0, -alt / 2 + 8 + fonte / 2), larg - 8, NGUIText.Alignment.Center, true, false, 1.5f);
                    // The badge is drawn last, so it sits over the top of the tile image.
                    if (peça.Inicial) { Img(g, Desenho.Cartao(74, 20, 10f, OuroForte, Color.clear, 0f, false), 74, 20, centro + new Vector2(0, alt / 2 - 6 - 10)); Texto(g, "INICIAL", 11, Escuro, centro + new Vector2(0, alt / 2 - 6 - 10), 74, NGUIText.Alignment.Center, true, false, 1.2f, false, true); }
                }
                // For example, "Página 2 de 3" on the second of three pages.
                if (textoPagina != null) textoPagina.text = $"Página {pagina + 1} de {paginas}";
            }
            // First drawing, at page 0.
            recompor();

            // As fichas: o total (as do mapa e a escuridão) e um cartão por tipo.
            int somaFichas = d.Fichas.Values.Sum() + d.Escuridao;
            Texto(tela, "FICHAS", 26, Ouro, new Vector2(xDados + larguraDados / 2, topo - 16), larguraDados, NGUIText.Alignment.Left, true, false, 2);
            Texto(tela, somaFichas + " no total", 21, Apagado, new Vector2(xDados + larguraDados / 2, topo - 16), larguraDados, NGUIText.Alignment.Right);

            // as fichas por tipo (as do mapa, primeiro; a escuridão, no fim), em cartões
            var lista = Preparacao.TiposFicha.Where(t => d.Fichas.ContainsKey(t.tipo)).Select(t => (nome: t.nome, arquivo: t.arquivo, qtd: d.Fichas[t.tipo])).ToList();
            // The darkness card appears only for a positive count, and always last.
            if (d.Escuridao > 0) lista.Add(("Escuridão", "Darkness-Token", d.Escuridao));
            // Dois cartões por linha.
            int largCard = Mathf.RoundToInt((larguraDados - 10) / 2f);
            const int altCard = 68;
            for (int i = 0; i < lista.Count; i++)
            {
                var (nome, arquivo, qtd) = lista[i];
                // i % 2 picks the column and i / 2 the row. Rows step down 78 units from the
                // column top.
                var c = new Vector2(xDados + largCard / 2f + (i % 2) * (largCard + 10), topo - 46 - altCard / 2f - (i / 2) * (altCard + 10));
                Img(tela, Desenho.Cartao(largCard, altCard, 10f, FundoCartao, BordaCartao, 1f, false), largCard, altCard, c);
                var tex = Desenho.Circulo(TexturaDoJogo(arquivo), 92);
                // The icon and its shadow are drawn only when a texture results, so an unfound
                // texture leaves just the name and count.
                if (tex != null) { Img(tela, Desenho.Sombra(60, 60, 26, 8), 60, 60, c + new Vector2(-largCard / 2f + 14 + 23, -3), new Color(1, 1, 1, 0.8f)); Img(tela, tex, 46, 46, c + new Vector2(-largCard / 2f + 14 + 23, 0)); }
                // The name fills the space between the icon's slot (72 units from the left) and
                // the count (about 58 from the right).
                Texto(tela, nome, 21, Creme, c + new Vector2(-largCard / 2f + 72 + (largCard - 130) / 2f, 0), largCard - 130, NGUIText.Alignment.Left, true);
                Texto(tela, qtd.ToString(), 30, Ouro, c + new Vector2(largCard / 2f - 14 - 25, 0), 50, NGUIText.Alignment.Right, true);
            }

            // O aviso no pé do painel direito, num cartão de borda dourada.
            {
                int larg = Mathf.RoundToInt(larguraDados);
                const int alt = 76;
                // The note card rests on painelBase, the bottom of the right column.
                var c = new Vector2(xDados + larg / 2f, painelBase + alt / 2f);
                Img(tela, Desenho.Cartao(larg, alt, 10f, Color.clear, new Color(0.7882353f, 0.65882355f, 0.41568628f, 0.5f), 1f, true), larg, alt, c);
                Img(tela, Desenho.Olho(48, OuroForte), 24, 24, c + new Vector2(-larg / 2f + 16 + 12, 14));
                var aviso = Texto(tela, "Inimigos e terreno (fogueiras, fontes, barris...) aparecem durante a partida.", 18, Apagado, c + new Vector2(-larg / 2f + 54 + (larg - 70) / 2f, 0), larg - 70, NGUIText.Alignment.Left, italico: true);
                // Lets long text grow the label's height instead of shrinking the font, which is
                // what Texto set.
                aviso.overflowMethod = UILabel.Overflow.ResizeHeight;
                aviso.spacingY = 3;
            }

            // O botão "Começar": a seta dourada no canto inferior direito do quadro; fecha a tela.
            const int largBotao = 300, altBotao = 70;
            // The button sits in the frame's bottom-right corner: x = 780 - 64 - 150 = 566, y =
            // -450 + 40 + 35 = -375.
            var posBotao = new Vector2(L / 2 - margem - largBotao / 2f, -A / 2 + 40 + altBotao / 2f);
            var seta = Img(tela, Desenho.Seta(largBotao, altBotao), largBotao, altBotao, posBotao, new Color(0.93f, 0.93f, 0.93f, 1f));
            Texto(tela, "Começar", 36, TextoBotao, posBotao + new Vector2(-18, 2), largBotao - 80, NGUIText.Alignment.Center, false, false, 0, true);
            // The arrow image itself becomes the button. A click only calls fechou; nothing in
            // this class removes the screen.
            Clicavel(seta, fechou, Color.white);

            Plugin.Log.LogInfo($"[preparacao] tela montada ({quantas} pecas, {colunas} por linha, {paginas} pagina(s), {lista.Count} tipos de ficha, fonte {(garamond != null ? garamond.name : "do jogo")})");
            return raizObj;
        }

        // ---------------------------------------------------------------- construção
        static UITexture Img(Transform pai, Texture tex, float w, float h, Vector2 pos, Color? cor = null)
        {
            // Every widget takes the root's layer so it renders and receives input with the rest
            // of the screen.
            var go = new GameObject("Img") { layer = raizObj.layer }; go.transform.SetParent(pai, false);
            go.transform.localPosition = pos;
            var t = go.AddComponent<UITexture>(); t.mainTexture = tex; t.color = cor ?? Color.white;
            // Sizes are rounded and kept at 2 or more.
            t.width = Mathf.Max(2, Mathf.RoundToInt(w)); t.height = Mathf.Max(2, Mathf.RoundToInt(h));
            t.depth = ++prof;
            return t;
        }

        /// <summary>
        /// Relies on garamond or modeloTexto being set, which Montar checks first. Label height is
        /// 1.45 times the font size (58 gives 84), and ShrinkContent scales text down to fit the
        /// width.
        /// </summary>
        static UILabel Texto(Transform pai, string texto, int tamanho, Color cor, Vector2 pos, float largura, NGUIText.Alignment alinhar, bool negrito = false, bool italico = false, float espaco = 0, bool sombra = false, bool semSombra = false)
        {
            var go = new GameObject("Texto") { layer = raizObj.layer }; go.transform.SetParent(pai, false);
            go.transform.localPosition = pos;
            var l = go.AddComponent<UILabel>();
            // A Garamond, quando acho; senão, a letra do texto da mensagem.
            if (garamond != null) l.trueTypeFont = garamond; else l.ambigiousFont = modeloTexto.ambigiousFont;
            l.fontStyle = italico ? FontStyle.Italic : FontStyle.Normal;
            // Negrito falso: um contorno na própria cor da letra; os outros textos levam uma sombra escura.
            if (negrito) { l.effectStyle = UILabel.Effect.Outline8; l.effectColor = new Color(cor.r, cor.g, cor.b, cor.a * 0.85f); l.effectDistance = new Vector2(0.6f, 0.6f); }
            else { l.effectStyle = semSombra ? UILabel.Effect.None : UILabel.Effect.Shadow; l.effectColor = new Color(0, 0, 0, sombra ? 0.6f : 0.35f); l.effectDistance = sombra ? new Vector2(0, 3) : new Vector2(1, 1); }
            l.fontSize = tamanho; l.color = cor;
            l.alignment = alinhar; l.spacingX = Mathf.RoundToInt(espaco); l.overflowMethod = UILabel.Overflow.ShrinkContent;
            l.width = Mathf.Max(10, Mathf.RoundToInt(largura)); l.height = Mathf.RoundToInt(tamanho * 1.45f);
            // Encoding is off, so brackets in the text are printed as they are and not read as
            // NGUI markup.
            l.supportEncoding = false; l.text = texto; l.depth = ++prof;
            return l;
        }

        /// <summary>Clicável com a cor de destaque ao passar e mais escura ao apertar; toca o som do jogo ao clicar.</summary>
        static void Clicavel(UIWidget w, Action clique, Color destaque)
        {
            NGUITools.AddWidgetCollider(w.gameObject);
            // The hover and pressed colours are set through the UIButtonColor base. Pressed is the
            // base colour at 80% with full alpha.
            var b = w.gameObject.AddComponent<UIButton>();
            b.tweenTarget = w.gameObject;
            b.defaultColor = w.color; b.hover = destaque; b.pressed = new Color(w.color.r * 0.8f, w.color.g * 0.8f, w.color.b * 0.8f, 1);
            UIEventListener.Get(w.gameObject).onClick = _ =>
            {
                // A failure to play the sound is ignored so that the click action still runs.
                try { FFG.JIME.JIME_AudioExtension.PlayCheckBoxSound(SingletonBehaviour<FFG.Common.AudioController>.Instance); } catch { }
                clique();
            };
        }

        /// <summary>O botão redondo de passar de página, com a seta para a direita ou para a esquerda.</summary>
        static void BotaoRedondo(Transform pai, Vector2 pos, bool direita, Action clique)
        {
            var fundo = Img(pai, Desenho.Cartao(48, 48, 24f, new Color(0.039215688f, 0.047058824f, 0.03137255f, 0.4f), new Color(0.6039216f, 0.48235294f, 0.29411766f, 0.6f), 1f, false), 48, 48, pos, new Color(0.9f, 0.9f, 0.9f, 1f));
            // Three chevron points pointing right or left, drawn by Tracos and shown at 20 units.
            var pontos = direita
                ? new[] { new Vector2(9, 5), new Vector2(16, 12), new Vector2(9, 19) }
                : new[] { new Vector2(15, 5), new Vector2(8, 12), new Vector2(15, 19) };
            Img(pai, Desenho.Tracos(direita ? "dir" : "esq", 40, Ouro, 2.4f, new[] { pontos }), 20, 20, pos);
            // The whole 48-unit disc is the click area, and it turns white on hover.
            Clicavel(fundo, clique, Color.white);
        }

        static readonly Dictionary<string, Texture2D> texturas = new Dictionary<string, Texture2D>();
        static Texture2D TexturaDoJogo(string nome)
        {
            // Procura a textura pelo nome entre as já carregadas pelo jogo e guarda a que achar.
            if (texturas.TryGetValue(nome, out var t) && t != null) return t;
            t = Resources.FindObjectsOfTypeAll<Texture2D>().FirstOrDefault(x => x.name == nome);
            // Misses are not cached, so a missing name is searched again on every call.
            if (t != null) texturas[nome] = t;
            return t;
        }
    }
}
