/*
 * Adds a coroutine extension to Animation that, when time scale is to be ignored, advances a clip
 * by real elapsed time each frame, setting its normalized time and sampling it, so it keeps moving
 * while Time.timeScale is zero. With useTimeScale true it only starts the clip through the
 * instance Play and ends without calling onComplete.
 */
using System.Collections;
using UnityEngine;

public static class AnimationExtensions {
    public static IEnumerator Play(this Animation animation, string clipName, bool useTimeScale, System.Action onComplete) {
        if (!useTimeScale) {
            AnimationState _currentState = animation[clipName];

            bool isPlaying = true;
            float _startTime = 0f;
            float _progressTime = 0f;
            float _timeAtLastFrame = 0f;
            float _timeAtCurrentFrame = 0f;
            float deltaTime = 0f;

            animation.Play(clipName);
            _timeAtLastFrame = Time.realtimeSinceStartup;

            while (isPlaying) {
                _timeAtCurrentFrame = Time.realtimeSinceStartup;
                // Delta comes from Time.realtimeSinceStartup, which timeScale does not affect;
                // e.g. 0.016 s per frame on a 0.5 s clip moves normalizedTime by 0.032.
                deltaTime = _timeAtCurrentFrame - _timeAtLastFrame;
                _timeAtLastFrame = _timeAtCurrentFrame;

                _progressTime += deltaTime;
                _currentState.normalizedTime = _progressTime / _currentState.length;
                animation.Sample();

                // A non-looping clip stops after the first frame whose progress passes its length;
                // a looping clip restarts at zero, dropping the overshoot, and never reaches
                // onComplete.
                if (_progressTime > _currentState.length) {
                    if (_currentState.wrapMode != WrapMode.Loop) {
                        isPlaying = false;
                    } else {
                        _progressTime = 0.0f;
                    }
                }

                yield return new WaitForEndOfFrame();
            }

            yield return null;

            if (onComplete != null) {
                onComplete.Invoke();
            }
        } else {
            animation.Play(clipName);
        }
    }
}
