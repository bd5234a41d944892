/*
 * Substituto do kit de interface (NGUI), no espaço de nomes global como o de verdade: só o que o
 * plug-in e o jogo substituto chamam. Os widgets são dados (profundidade, tamanho, cor, texto); o
 * clique chega por UICamera.Clicar, que manda "OnClick" ao objeto com colisor, e os botões rodam
 * os seus EventDelegate. UIGrid arruma os filhos ativos numa coluna; as caixas dos widgets vêm do
 * tamanho e da posição deles. Localization serve os textos do jogo por uma tabela.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public class UIRect : MonoBehaviour
{
    /// <summary>Os cantos no mundo: embaixo à esquerda, em cima à esquerda, em cima à direita, embaixo à direita.</summary>
    public virtual Vector3[] worldCorners => Cantos(new Vector4(0, 0, 0, 0));

    protected Vector3[] Cantos(Vector4 r)
    {
        float x0 = r.x - r.z / 2, x1 = r.x + r.z / 2, y0 = r.y - r.w / 2, y1 = r.y + r.w / 2;
        return new[] { transform.TransformPoint(new Vector3(x0, y0, 0)), transform.TransformPoint(new Vector3(x0, y1, 0)),
                       transform.TransformPoint(new Vector3(x1, y1, 0)), transform.TransformPoint(new Vector3(x1, y0, 0)) };
    }
}

public class UIWidget : UIRect
{
    public int depth, width = 100, height = 100;
    public Color color = Color.white;
    public override Vector3[] worldCorners => Cantos(new Vector4(0, 0, width, height));
}

public class UITexture : UIWidget
{
    public Texture mainTexture;
}

public static class NGUIText
{
    public enum Alignment { Left, Center, Right }
}

public class UILabel : UIWidget
{
    public enum Effect { None, Shadow, Outline8 }
    public enum Overflow { ShrinkContent, ResizeHeight }
    public string text = "";
    public Font trueTypeFont;
    public UnityEngine.Object ambigiousFont { get => trueTypeFont; set => trueTypeFont = value as Font; }
    public int fontSize = 16, spacingX, spacingY;
    public FontStyle fontStyle;
    public Effect effectStyle;
    public Color effectColor;
    public Vector2 effectDistance;
    public NGUIText.Alignment alignment;
    public Overflow overflowMethod;
    public bool supportEncoding = true;
}

public class UIDrawCall
{
    public enum Clipping { None, SoftClip }
}

public class UIPanel : UIRect
{
    public static readonly List<UIPanel> list = new List<UIPanel>();
    public int depth, sortingOrder;
    public UIDrawCall.Clipping clipping;
    public Vector4 baseClipRegion;
    public Vector2 clipSoftness;

    /// <summary>Os widgets que este painel desenha: os de baixo dele que não têm outro painel no meio.</summary>
    public List<UIWidget> widgets => GetComponentsInChildren<UIWidget>().Where(w => NGUITools.FindInParents<UIPanel>(w.gameObject) == this).ToList();

    public override Vector3[] worldCorners => Cantos(clipping == UIDrawCall.Clipping.None ? new Vector4(0, 0, Screen.width, Screen.height) : baseClipRegion);
    public void Refresh() { }
    void OnEnable() => list.Add(this);
    void OnDisable() => list.Remove(this);
}

public class UIRoot : MonoBehaviour
{
    public static readonly List<UIRoot> list = new List<UIRoot>();
    public int activeHeight = 1080;
    void OnEnable() => list.Add(this);
    void OnDisable() => list.Remove(this);
}

[Serializable]
public class EventDelegate
{
    public delegate void Callback();
    Callback chamada;
    public EventDelegate(Callback call) { chamada = call; }
    public MonoBehaviour target => chamada?.Target as MonoBehaviour;
    public static void Execute(List<EventDelegate> lista)
    {
        foreach (var d in lista.ToList()) d.chamada?.Invoke();
    }
}

public class UIButtonColor : MonoBehaviour
{
    public GameObject tweenTarget;
    public Color hover, pressed;
    public Color defaultColor { get; set; }
}

public class UIButton : UIButtonColor
{
    public List<EventDelegate> onClick = new List<EventDelegate>();
    void OnClick() => EventDelegate.Execute(onClick);
}

public class UIEventTrigger : MonoBehaviour
{
    public List<EventDelegate> onClick = new List<EventDelegate>();
    void OnClick() => EventDelegate.Execute(onClick);
}

public class UIEventListener : MonoBehaviour
{
    public delegate void VoidDelegate(GameObject go);
    public VoidDelegate onClick;
    void OnClick() => onClick?.Invoke(gameObject);
    public static UIEventListener Get(GameObject go) => go.GetComponent<UIEventListener>() ?? go.AddComponent<UIEventListener>();
}

public static class UICamera
{
    public static Camera currentCamera;
    public static Vector2 lastEventPosition;

    /// <summary>O clique do jogador: chega só a um objeto ativo com colisor, como o raio do NGUI.</summary>
    public static void Clicar(GameObject alvo)
    {
        if (alvo == null || !alvo.activeInHierarchy || alvo.GetComponent<Collider>() == null) throw new InvalidOperationException("nada clicável em " + alvo?.name);
        alvo.SendMessage("OnClick");
    }
}

public class UIGrid : MonoBehaviour
{
    const float AlturaLinha = 60f;

    /// <summary>Os filhos ativos numa coluna, na ordem dos irmãos.</summary>
    public void Reposition()
    {
        int i = 0;
        foreach (Transform filho in transform)
            if (filho.gameObject.activeSelf) filho.localPosition = new Vector3(0, -AlturaLinha * i++, 0);
    }
}

public class UIProgressBar : MonoBehaviour
{
    public enum FillDirection { TopToBottom }
    public UIWidget backgroundWidget, foregroundWidget;
    public FillDirection fillDirection;
}

public class UISlider : UIProgressBar { }
public class UIScrollBar : UISlider { }

public class UIScrollView : MonoBehaviour
{
    public enum Movement { Vertical }
    public enum DragEffect { MomentumAndSpring }
    public enum ShowCondition { OnlyIfNeeded }
    public Movement movement;
    public DragEffect dragEffect;
    public ShowCondition showScrollBars;
    public bool restrictWithinPanel, disableDragIfFits;
    public float scrollWheelFactor;
    public UIProgressBar verticalScrollBar;
    public UIPanel panel => GetComponent<UIPanel>();
    // O arraste não é simulado: a vista só guarda o que recebe.
    public void InvalidateBounds() { }
    public void ResetPosition() { }
    public void UpdateScrollbars(bool recalcular) { }
}

public class UIDragScrollView : MonoBehaviour
{
    public UIScrollView scrollView;
}

public class UILocalize : MonoBehaviour
{
    public string key;
    void OnEnable() { var l = GetComponent<UILabel>(); if (l != null && key != null) l.text = Localization.Get(key); }
}

public class UIPopupList : MonoBehaviour
{
    public List<string> items = new List<string>();
    public List<object> itemData = new List<object>();
    public List<EventDelegate> onChange = new List<EventDelegate>();
    public bool isLocalized;
    /// <summary>O objeto que o popup avisaria sem onChange; o jogo substituto não o usa.</summary>
    public GameObject eventReceiver;
    string selecionado;

    /// <summary>Mudar a escolha avisa onChange na hora.</summary>
    public string value
    {
        get => selecionado;
        set
        {
            if (selecionado == value) return;
            selecionado = value;
            EventDelegate.Execute(onChange);
        }
    }
}

public static class NGUITools
{
    public static T FindInParents<T>(GameObject go) where T : Component => go.transform.GetComponentInParent<T>();

    /// <summary>O colisor do tamanho do widget, para o objeto receber cliques.</summary>
    public static BoxCollider AddWidgetCollider(GameObject go)
    {
        var c = go.GetComponent<BoxCollider>() ?? go.AddComponent<BoxCollider>();
        UpdateWidgetCollider(go);
        return c;
    }

    public static void UpdateWidgetCollider(GameObject go)
    {
        var w = go.GetComponent<UIWidget>();
        var c = go.GetComponent<BoxCollider>();
        if (w != null && c != null) c.size = new Vector3(w.width, w.height, 0);
    }

    public static void MarkParentAsChanged(GameObject go) { }
}

public static class NGUIMath
{
    /// <summary>A caixa dos widgets ativos de <paramref name="conteudo"/>, no espaço local de <paramref name="relativo"/>.</summary>
    public static Bounds CalculateRelativeWidgetBounds(Transform relativo, Transform conteudo)
    {
        var pontos = conteudo.GetComponentsInChildren<UIWidget>().SelectMany(w => w.worldCorners).Select(relativo.InverseTransformPoint).ToList();
        if (pontos.Count == 0) return new Bounds(Vector3.zero, Vector3.zero);
        var b = new Bounds(pontos[0], Vector3.zero);
        foreach (var p in pontos) b.Encapsulate(p);
        return b;
    }
}

public static class Localization
{
    /// <summary>Os textos do jogo, por chave.</summary>
    public static readonly Dictionary<string, string> Textos = new Dictionary<string, string>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string Get(string key, bool warnIfMissing = true, ulong idioma = 0) => key != null && Textos.TryGetValue(key, out var t) ? t : key;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool Has(string key) => key != null && Textos.ContainsKey(key);
}
