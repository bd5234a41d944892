/*
 * Substituto do motor (Unity): objetos, hierarquia, componentes, corrotinas, câmeras, telas,
 * texturas, preferências e a matemática, só o que o plug-in e os outros substitutos chamam. Não
 * desenha nada. O anfitrião faz o papel do laço do motor com Motor.Quadro(dt): Start, Update, as
 * corrotinas, o OnPreRender/OnPostRender das câmeras ligadas e, no fim do quadro, o Destroy
 * adiado. Um objeto destruído se compara igual a null, como no motor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal static readonly List<Object> Vivos = new List<Object>();
        static int ultimoId;
        readonly int id = ++ultimoId;
        internal bool destruido;
        string nome = "";

        public Object() { Vivos.Add(this); }

        public virtual string name { get => nome; set => nome = value; }
        public int GetInstanceID() => id;

        static bool Nulo(Object o) => (object)o == null || o.destruido;
        public static bool operator ==(Object a, Object b) => Nulo(a) || Nulo(b) ? Nulo(a) && Nulo(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);

        /// <summary>Destrói no fim do quadro, como o motor.</summary>
        public static void Destroy(Object o) { if (!Nulo(o)) Motor.Adiados.Add(o); }

        /// <summary>
        /// Neither branch sends OnDestroy, which Unity sends to destroyed MonoBehaviours; a
        /// GameObject's behaviours get OnDisable only through SetActive(false).
        /// </summary>
        public static void DestroyImmediate(Object o)
        {
            if (Nulo(o)) return;
            if (o is GameObject go)
            {
                go.SetActive(false);
                foreach (Transform filho in go.transform.Cast<Transform>().ToList()) DestroyImmediate(filho.gameObject);
                go.transform.SetParent(null, false);
                foreach (var c in go.componentes) { c.destruido = true; Vivos.Remove(c); }
            }
            else if (o is Component c)
            {
                if (c is Behaviour b && b.enabled && c.gameObject.activeInHierarchy) Motor.Mensagem(c, "OnDisable");
                c.gameObject.componentes.Remove(c);
            }
            o.destruido = true;
            Vivos.Remove(o);
        }

        /// <summary>Copia a hierarquia com os componentes e o seu estado; o que apontava para dentro do original aponta para dentro da cópia.</summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            var origem = original as GameObject ?? (original as Component).gameObject;
            var mapa = new Dictionary<Object, Object>();
            var copia = Copiar(origem, mapa);
            foreach (var par in mapa)
                if (par.Key is Component c && !(c is Transform))
                {
                    // Every instance field declared below MonoBehaviour, Behaviour or Component is
                    // copied, private ones included; Unity copies only serialized fields, so on a
                    // Unity clone private non-SerializeField fields and delegate fields keep their
                    // initializer values.
                    for (var t = c.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                        foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                            f.SetValue(par.Value, CopiarValor(f.GetValue(c), mapa));
                    if (c is Behaviour b) ((Behaviour)par.Value).enabled = b.enabled;
                }
            copia.name = origem.name + "(Clone)";
            copia.transform.SetParent(parent, false);
            foreach (var c in copia.GetComponentsInChildren<Component>(true)) Motor.Acordar(c);
            return original is GameObject ? (T)(Object)copia : (T)mapa[original];
        }

        static GameObject Copiar(GameObject origem, Dictionary<Object, Object> mapa)
        {
            var go = new GameObject(origem.name) { layer = origem.layer };
            go.ativo = origem.ativo;
            var t = go.transform;
            t.localPosition = origem.transform.localPosition; t.localRotation = origem.transform.localRotation; t.localScale = origem.transform.localScale;
            mapa[origem] = go; mapa[origem.transform] = t;
            foreach (var c in origem.componentes.Where(c => !(c is Transform))) mapa[c] = go.Criar(c.GetType());
            foreach (Transform filho in origem.transform) Copiar(filho.gameObject, mapa).transform.SetParent(t, false);
            return go;
        }

        /// <summary>
        /// Arrays, and classes from other assemblies or not marked serializable, are returned as
        /// is, so the clone shares them with the original; Unity gives the clone its own copy of a
        /// serialized array.
        /// </summary>
        static object CopiarValor(object v, Dictionary<Object, Object> mapa)
        {
            switch (v)
            {
                case Object o: return mapa.TryGetValue(o, out var novo) ? novo : o;
                case Delegate d when d.Target is Object alvo && mapa.ContainsKey(alvo):
                    return Delegate.CreateDelegate(d.GetType(), mapa[alvo], d.Method);
                case IList lista when v.GetType().IsGenericType:
                    var nova = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var item in lista) nova.Add(CopiarValor(item, mapa));
                    return nova;
                case object _ when v.GetType().Assembly == typeof(Object).Assembly && v.GetType().IsClass && v.GetType().IsSerializable && !(v is Delegate):
                    var copia = System.Runtime.Serialization.FormatterServices.GetUninitializedObject(v.GetType());
                    foreach (var f in v.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                        f.SetValue(copia, CopiarValor(f.GetValue(v), mapa));
                    return copia;
                default: return v;
            }
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> componentes = new List<Component>();
        internal bool ativo = true;
        public int layer;
        public Transform transform { get; }

        public GameObject(string name)
        {
            this.name = name;
            transform = (Transform)Criar(typeof(Transform));
        }

        public bool activeSelf => ativo;
        public bool activeInHierarchy => ativo && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool valor)
        {
            if (ativo == valor) return;
            bool antes = activeInHierarchy;
            var desligados = antes ? GetComponentsInChildren<Behaviour>() : new Behaviour[0];
            ativo = valor;
            if (activeInHierarchy == antes) return;
            if (valor) foreach (var c in GetComponentsInChildren<Component>()) Motor.Acordar(c);
            else foreach (var b in desligados) if (b.enabled) Motor.Mensagem(b, "OnDisable");
        }

        internal Component Criar(Type tipo)
        {
            var c = (Component)Activator.CreateInstance(tipo, true);
            c.gameObject = this;
            componentes.Add(c);
            return c;
        }

        public Component AddComponent(Type tipo)
        {
            var c = Criar(tipo);
            Motor.Acordar(c);
            return c;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public T GetComponent<T>() => transform.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => transform.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => transform.GetComponentsInChildren<T>(includeInactive);

        /// <summary>
        /// A method that no component has is skipped silently; Unity's default RequireReceiver logs
        /// an error in that case.
        /// </summary>
        public void SendMessage(string metodo)
        {
            foreach (var c in componentes.ToList()) Motor.Mensagem(c, metodo);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.componentes.OfType<T>().FirstOrDefault();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var lista = new List<T>();
            void Juntar(Transform t)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) return;
                lista.AddRange(t.gameObject.componentes.OfType<T>());
                foreach (Transform filho in t) Juntar(filho);
            }
            Juntar(transform);
            return lista.ToArray();
        }

        /// <summary>
        /// Inactive parents are searched too; Unity's GetComponentInParent() returns only
        /// components on active GameObjects by default.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
            {
                var c = t.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }
    }

    public class Transform : Component, IEnumerable
    {
        readonly List<Transform> filhos = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get; private set; }
        public int childCount => filhos.Count;
        public Transform GetChild(int i) => filhos[i];
        public IEnumerator GetEnumerator() => filhos.ToList().GetEnumerator();

        public void SetParent(Transform novo, bool worldPositionStays)
        {
            Vector3 pos = position; Quaternion rot = rotation;
            parent?.filhos.Remove(this);
            parent = novo;
            novo?.filhos.Add(this);
            // Only position and rotation are kept; localScale is left unchanged, while Unity also
            // adjusts it to keep the world scale.
            if (worldPositionStays) { position = pos; rotation = rot; }
        }

        public Transform Find(string caminho)
        {
            var t = this;
            foreach (var nome in caminho.Split('/'))
                if ((t = t.filhos.FirstOrDefault(f => f.name == nome)) == null) return null;
            return t;
        }

        /// <summary>
        /// A root transform reports 0 here; in Unity it gets its index among the scene's root
        /// objects.
        /// </summary>
        public int GetSiblingIndex() => parent == null ? 0 : parent.filhos.IndexOf(this);
        public void SetSiblingIndex(int i)
        {
            if (parent == null) return;
            parent.filhos.Remove(this);
            parent.filhos.Insert(Mathf.Clamp(i, 0, parent.filhos.Count), this);
        }
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        public bool IsChildOf(Transform outro)
        {
            for (var t = this; t != null; t = t.parent) if (t == outro) return true;
            return false;
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            var local = localPosition + localRotation * Vector3.Scale(localScale, p);
            return parent == null ? local : parent.TransformPoint(local);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var local = Quaternion.Inverse(localRotation) * ((parent == null ? p : parent.InverseTransformPoint(p)) - localPosition);
            return new Vector3(local.x / localScale.x, local.y / localScale.y, local.z / localScale.z);
        }

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.TransformPoint(localPosition);
            set => localPosition = parent == null ? value : parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public Vector3 up => rotation * Vector3.up;
        public void SetPositionAndRotation(Vector3 p, Quaternion r) { position = p; rotation = r; }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// This is a plain field, so changing it sends no OnEnable or OnDisable, unlike Unity's
        /// enabled property.
        /// </summary>
        public bool enabled = true;
    }

    public class Coroutine
    {
        internal readonly Stack<IEnumerator> pilha = new Stack<IEnumerator>();
        internal float ate;
        internal int desde = Time.frameCount;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool acordado, iniciado;
        internal readonly List<Coroutine> rotinas = new List<Coroutine>();

        /// <summary>Roda até o primeiro yield agora; o resto, nos quadros seguintes.</summary>
        public Coroutine StartCoroutine(IEnumerator rotina)
        {
            // The coroutine starts even on an inactive object; Unity refuses with an error when
            // the GameObject is inactive.
            var r = new Coroutine();
            r.pilha.Push(rotina);
            if (Motor.Avancar(r)) rotinas.Add(r);
            return r;
        }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float segundos;
        public WaitForSeconds(float seconds) { segundos = seconds; }
    }

    /// <summary>O laço do motor, que o anfitrião roda quadro a quadro.</summary>
    public static class Motor
    {
        internal static readonly List<Object> Adiados = new List<Object>();
        static readonly Dictionary<(Type, string), MethodInfo> metodos = new Dictionary<(Type, string), MethodInfo>();

        internal static void Mensagem(Component c, string nome)
        {
            var chave = (c.GetType(), nome);
            if (!metodos.TryGetValue(chave, out var m))
            {
                for (var t = c.GetType(); m == null && t != null; t = t.BaseType)
                    m = t.GetMethod(nome, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                metodos[chave] = m;
            }
            try { m?.Invoke(c, null); }
            catch (TargetInvocationException e) { Console.WriteLine($"[motor] {c.GetType().Name}.{nome}: {e.InnerException}"); }
        }

        /// <summary>Awake na primeira vez que o objeto está ativo, e então OnEnable.</summary>
        internal static void Acordar(Component c)
        {
            // A disabled behaviour gets no Awake here; Unity runs Awake on a disabled script of an
            // active object and withholds only OnEnable.
            if (!c.gameObject.activeInHierarchy || (c is Behaviour b && !b.enabled)) return;
            if (c is MonoBehaviour mb && !mb.acordado) { mb.acordado = true; Mensagem(c, "Awake"); }
            if (!c.destruido) Mensagem(c, "OnEnable");
        }

        /// <summary>Avança a corrotina até o próximo yield; falso quando ela termina.</summary>
        internal static bool Avancar(Coroutine r)
        {
            while (r.pilha.Count > 0)
            {
                var topo = r.pilha.Peek();
                try { if (!topo.MoveNext()) { r.pilha.Pop(); continue; } }
                catch (Exception e) { Console.WriteLine("[motor] corrotina: " + e); return false; }
                switch (topo.Current)
                {
                    case WaitForSeconds w: r.ate = Time.time + w.segundos; return true;
                    case IEnumerator dentro: r.pilha.Push(dentro); continue;
                    default: return true;
                }
            }
            return false;
        }

        /// <summary>Um quadro de <paramref name="dt"/> segundos.</summary>
        public static void Quadro(float dt = 1f / 60f)
        {
            Time.unscaledDeltaTime = dt;
            Time.time += dt; Time.unscaledTime += dt; Time.frameCount++;
            var ativos = Object.Vivos.OfType<MonoBehaviour>().ToList();
            foreach (var mb in ativos)
            {
                if (mb.destruido || !mb.enabled || !mb.gameObject.activeInHierarchy) continue;
                if (!mb.iniciado) { mb.iniciado = true; Mensagem(mb, "Start"); }
                Mensagem(mb, "Update");
            }
            // A coroutine on an inactive object only pauses and resumes once the object is active
            // again; Unity stops a deactivated GameObject's coroutines for good.
            foreach (var mb in ativos)
                foreach (var r in mb.rotinas.ToList())
                    if (!mb.destruido && mb.gameObject.activeInHierarchy && Time.time >= r.ate && r.desde != Time.frameCount && !Avancar(r)) mb.rotinas.Remove(r);
            foreach (var cam in Object.Vivos.OfType<Camera>().Where(c => c.enabled && c.gameObject.activeInHierarchy).ToList())
            {
                cam.gameObject.SendMessage("OnPreRender");
                cam.gameObject.SendMessage("OnPostRender");
            }
            foreach (var o in Adiados.ToList()) Object.DestroyImmediate(o);
            Adiados.Clear();
            Input.apertadas.Clear();
        }

        /// <summary>Fecha a cena inteira: destrói todos os objetos e limpa as preferências.</summary>
        public static void Reiniciar()
        {
            foreach (var go in Object.Vivos.OfType<GameObject>().Where(g => g.transform.parent == null).ToList()) Object.DestroyImmediate(go);
            Object.Vivos.Clear();
            Adiados.Clear();
            PlayerPrefs.valores.Clear();
            Input.apertadas.Clear();
            Application.UrlAberta = null; Application.Saindo = false;
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public enum KeyCode { Plus, Minus, Equals, KeypadPlus, KeypadMinus }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> apertadas = new HashSet<KeyCode>();
        public static bool GetKeyDown(KeyCode k) => apertadas.Contains(k);
        /// <summary>A tecla conta como apertada no próximo quadro.</summary>
        public static void Apertar(KeyCode k) => apertadas.Add(k);
    }

    public static class Screen
    {
        public static int width = 1920, height = 1080;
    }

    public static class Application
    {
        /// <summary>O que o jogo pediu ao sistema: o endereço aberto e se pediu para fechar.</summary>
        public static string UrlAberta;
        public static bool Saindo;
        public static void OpenURL(string url) { UrlAberta = url; Debug.Log("[motor] abrir " + url); }
        public static void Quit() { Saindo = true; Debug.Log("[motor] o jogo fecha"); }
    }

    public static class Debug
    {
        public static void Log(object m) => Console.WriteLine(m);
    }

    public class Display
    {
        /// <summary>O primeiro é o monitor do jogo; o anfitrião põe as telas extras.</summary>
        public static Display[] displays = { new Display(1920, 1080) { active = true } };
        public Display(int largura, int altura) { systemWidth = renderingWidth = largura; systemHeight = renderingHeight = altura; }
        public bool active { get; private set; }
        public int systemWidth { get; }
        public int systemHeight { get; }
        public int renderingWidth { get; }
        public int renderingHeight { get; }
        public void Activate() => active = true;
    }

    public enum CameraClearFlags { SolidColor = 2 }
    public enum FontStyle { Normal, Bold, Italic }

    public class Camera : Behaviour
    {
        public bool orthographic, allowHDR, allowMSAA;
        public CameraClearFlags clearFlags;
        public Color backgroundColor;
        public float depth, nearClipPlane = 0.3f, farClipPlane = 1000f, orthographicSize = 5f;
        public int cullingMask = -1, targetDisplay;
        float? aspecto;
        public float aspect { get => aspecto ?? (float)Screen.width / Screen.height; set => aspecto = value; }

        /// <summary>Câmera ortográfica: o ponto da tela no plano a z da câmera.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            // The orthographic mapping is always used, whatever orthographic says; Unity projects
            // through the frustum for a perspective camera.
            float x = (p.x / Screen.width - 0.5f) * 2f * orthographicSize * aspect, y = (p.y / Screen.height - 0.5f) * 2f * orthographicSize;
            return transform.position + transform.rotation * new Vector3(x, y, p.z);
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Bounds bounds;
    }

    public class Collider : Component { }
    /// <summary>
    /// size starts at zero; Unity gives a new BoxCollider on an object with no mesh a size of (1,
    /// 1, 1).
    /// </summary>
    public class BoxCollider : Collider { public Vector3 size; }

    public static class RenderSettings
    {
        public static bool fog;
    }

    public static class PlayerPrefs
    {
        internal static readonly Dictionary<string, object> valores = new Dictionary<string, object>();
        public static int GetInt(string k, int padrao) => valores.TryGetValue(k, out var v) && v is int i ? i : padrao;
        public static string GetString(string k, string padrao) => valores.TryGetValue(k, out var v) && v is string s ? s : padrao;
        public static void SetInt(string k, int v) => valores[k] = v;
        public static void SetString(string k, string v) => valores[k] = v;
        /// <summary>O substituto guarda na memória do processo.</summary>
        public static void Save() { }
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.Vivos.OfType<T>().Where(o => !o.destruido).ToArray();
    }

    public class Font : Object
    {
        public Font(string name) { this.name = name; }
    }

    public class Texture : Object
    {
        internal Color[] pixels;
        public int width { get; protected set; }
        public int height { get; protected set; }
        /// <summary>As texturas do jogo não são legíveis por GetPixels.</summary>
        public bool isReadable { get; internal set; } = true;

        internal Color Amostra(float u, float v) =>
            pixels[Mathf.Clamp((int)(v * height), 0, height - 1) * width + Mathf.Clamp((int)(u * width), 0, width - 1)];
    }

    public class Texture2D : Texture
    {
        static Texture2D branca;
        public static Texture2D whiteTexture => branca != null ? branca : (branca = Cheia(4, 4, Color.white, "UnityWhite"));

        public Texture2D(int width, int height) { this.width = width; this.height = height; pixels = new Color[width * height]; }

        internal static Texture2D Cheia(int w, int h, Color cor, string nome)
        {
            var t = new Texture2D(w, h) { name = nome };
            for (int i = 0; i < t.pixels.Length; i++) t.pixels[i] = cor;
            return t;
        }

        public Color[] GetPixels()
        {
            // Unity throws UnityException here, not InvalidOperationException.
            if (!isReadable) throw new InvalidOperationException($"Texture '{name}' is not readable");
            return (Color[])pixels.Clone();
        }
        public void SetPixels(Color[] cores) => Array.Copy(cores, pixels, pixels.Length);
        /// <summary>
        /// There is no upload step: SetPixels already writes the array that Blit reads, while in
        /// Unity Blit sees SetPixels changes only after Apply.
        /// </summary>
        public void Apply() { }

        /// <summary>Lê da RenderTexture ativa o retângulo dado, para (x, y) desta textura.</summary>
        public void ReadPixels(Rect origem, int x, int y)
        {
            var rt = RenderTexture.active;
            for (int j = 0; j < (int)origem.height; j++)
                for (int i = 0; i < (int)origem.width; i++)
                    pixels[(y + j) * width + x + i] = rt.pixels[((int)origem.y + j) * rt.width + (int)origem.x + i];
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active;
        RenderTexture(int w, int h) { width = w; height = h; pixels = new Color[w * h]; }
        /// <summary>
        /// Each call creates a new texture, with no reuse pool as in Unity, and ReleaseTemporary
        /// destroys it at once.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height) => new RenderTexture(width, height);
        public static void ReleaseTemporary(RenderTexture rt) => Object.DestroyImmediate(rt);
    }

    public static class Graphics
    {
        /// <summary>Copia a textura para a RenderTexture, na escala dela.</summary>
        public static void Blit(Texture origem, RenderTexture destino)
        {
            // Each destination pixel takes the nearest source pixel at its centre, with no shader
            // and no filtering, while Unity samples according to the source's filter mode.
            for (int y = 0; y < destino.height; y++)
                for (int x = 0; x < destino.width; x++)
                    destino.pixels[y * destino.width + x] = origem.Amostra((x + 0.5f) / destino.width, (y + 0.5f) / destino.height);
        }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }
}
