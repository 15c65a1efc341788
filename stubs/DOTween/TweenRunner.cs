// Stand-in for DOTween's update loop (DG.Tweening): a hidden object whose behaviour advances every running tween by the
// frame's deltaTime.
using UnityEngine;
using Object = UnityEngine.Object;

namespace DG.Tweening
{
    internal class TweenRunner : MonoBehaviour
    {
        static TweenRunner instance;

        internal static void Ensure()
        {
            if (instance != null && instance.gameObject != null) return;
            Tween.Running.Clear();
            var go = new GameObject("[DOTween]");
            Object.DontDestroyOnLoad(go);
            instance = go.AddComponent<TweenRunner>();
        }

        void Update()
        {
            foreach (var t in Tween.Running.ToArray())
                t.Step(Time.deltaTime);
        }
    }
}
