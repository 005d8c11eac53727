// Stand-in for Unity (no rendering, physics or audio output): uGUI, TextMeshPro, UnityEvents, scene management
// and EasyButtons. Graphics hold their state for the host to read; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    [Serializable]
    public class UnityEvent
    {
        [NonSerialized] readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveListener(UnityAction call) => listeners.Remove(call);
        public void RemoveAllListeners() => listeners.Clear();
        public void Invoke() { foreach (var l in listeners.ToArray()) l(); }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    /// <summary>
    /// Empty here, so nothing is scaled to the screen size, unlike Unity's CanvasScaler.
    /// </summary>
    public sealed class CanvasScaler : MonoBehaviour { }
    public sealed class GraphicRaycaster : MonoBehaviour { }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
    }

    public class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic { public Sprite sprite; }
    public class RawImage : MaskableGraphic { public Texture texture; }

    public class Text : MaskableGraphic
    {
        public string text = "";
        public Font font;
        public int fontSize = 14;
        public TextAnchor alignment;
    }

    public class Selectable : MonoBehaviour { public bool interactable = true; }

    public class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }
}

namespace TMPro
{
    public abstract class TMP_Text : UnityEngine.UI.MaskableGraphic
    {
        public string text = "";
    }

    public class TextMeshPro : TMP_Text { }
    public class TextMeshProUGUI : TMP_Text { }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public Scene(string name, int buildIndex) { this.name = name; this.buildIndex = buildIndex; }
        public string name { get; }
        public int buildIndex { get; }
    }

    /// <summary>Scenes come from UnityHost.BuildScenes; a load replaces the scene at the end of the frame.</summary>
    public static class SceneManager
    {
        public static Scene GetActiveScene() => UnityHost.ActiveScene;
        public static void LoadScene(int sceneBuildIndex) => UnityHost.RequestScene(sceneBuildIndex);
        /// <summary>
        /// An unknown name becomes index -1, so the logged error gives build index -1, unlike
        /// Unity, whose error names the scene.
        /// </summary>
        public static void LoadScene(string sceneName) => UnityHost.RequestScene(UnityHost.SceneIndex(sceneName));
    }
}

namespace EasyButtons
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ButtonAttribute : Attribute { }
}
