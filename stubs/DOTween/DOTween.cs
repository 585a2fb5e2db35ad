// Stand-in for DOTween (DG.Tweening): a small tween library that fades an AudioSource's volume.
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public enum Ease
    {
        Linear,
    }

    public delegate void TweenCallback();

    public static class DOTween
    {
        public static Ease defaultEaseType = Ease.Linear;

        private static TweenRunner _runner;

        public static void Init()
        {
            Runner();
        }

        internal static TweenRunner Runner()
        {
            // Made again when Engine.Quit has destroyed the old one, whose tweens went with it.
            if (!_runner)
            {
                var go = new GameObject("[DOTween]");
                Object.DontDestroyOnLoad(go);
                _runner = go.AddComponent<TweenRunner>();
            }
            return _runner;
        }
    }

    /// <summary>
    /// Moves a volume linearly from its value at the first frame to the end value.
    /// </summary>
    public class Tweener
    {
        private AudioSource _target;
        private float _from;
        private float _to;
        private float _duration;
        private float _elapsed = -1f;
        private TweenCallback _onComplete;

        internal Tweener(AudioSource target, float endValue, float duration)
        {
            _target = target;
            _to = endValue;
            _duration = duration;
        }

        public Tweener OnComplete(TweenCallback callback)
        {
            _onComplete = callback;
            return this;
        }

        internal TweenCallback Completion
        {
            get { return _onComplete; }
        }

        internal AudioSource Target
        {
            get { return _target; }
        }

        // True when the tween is over. A destroyed target ends it without completing.
        internal bool Advance(float deltaTime, out bool completed)
        {
            completed = false;
            if (!_target)
            {
                return true;
            }
            if (_elapsed < 0f)
            {
                _from = _target.volume;
                _elapsed = 0f;
            }
            _elapsed += deltaTime;
            float t = _duration > 0f ? Mathf.Clamp01(_elapsed / _duration) : 1f;
            _target.volume = Mathf.Lerp(_from, _to, t);
            completed = t >= 1f;
            return completed;
        }
    }

    internal class TweenRunner : MonoBehaviour
    {
        internal List<Tweener> Tweens = new List<Tweener>();

        private void Update()
        {
            foreach (var tween in Tweens.ToArray())
            {
                bool completed;
                if (tween.Advance(Time.deltaTime, out completed))
                {
                    // Removed first, so a callback that throws is not called again.
                    Tweens.Remove(tween);
                    if (completed && tween.Completion != null)
                    {
                        tween.Completion();
                    }
                }
            }
        }
    }

    public static class AudioSourceTweens
    {
        public static Tweener DOFade(this AudioSource target, float endValue, float duration)
        {
            var tween = new Tweener(target, endValue, duration);
            DOTween.Runner().Tweens.Add(tween);
            return tween;
        }

        /// <summary>Ends the target's tweens without completing them; returns how many there were.</summary>
        public static int DOKill(this AudioSource target)
        {
            return DOTween.Runner().Tweens.RemoveAll(t => t.Target == target);
        }
    }
}
