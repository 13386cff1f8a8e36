/*
 * Fills an image from empty to full over a set duration, then runs registered callbacks, fires the
 * end event and deactivates the object. Run starts the fill; Stop skips the callbacks but still
 * fires the end event and deactivates.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Weltelio {

    public class WaitAfterThrowLastBall : MonoBehaviour {

        [SerializeField]
        Image _image;

        [SerializeField]
        float _durationTime;

        [SerializeField]
        UnityEvent _onStartAnimationUe;

        [SerializeField]
        UnityEvent _onEndAnimationUe;

        Action _onAnimationEnd;

        IEnumerator ExecuteIe () {
            var timeLapse = 0f;
            // With a duration of 2 and 0.5-second frames, fill goes 0.25, 0.5, 0.75, 1, then ends;
            // a zero or negative duration skips the loop and ends at once.
            while (timeLapse < _durationTime) {
                timeLapse += Time.deltaTime;
                _image.fillAmount = timeLapse / _durationTime;
                yield return null;
            }
            OnAnimationEnd();
        }

        public void Run () {
            _onStartAnimationUe.Invoke();
            StartCoroutine(ExecuteIe());
        }

        public void Stop () {
            _onEndAnimationUe.Invoke();
            gameObject.SetActive(false);
        }

        public void AddOnAnimationEnd (Action callback) {
            _onAnimationEnd += callback;
        }

        public void RemoveOnAnimationEnd (Action callback) {
            if (_onAnimationEnd != null) {
                _onAnimationEnd -= callback;
            }
        }

        public void OnAnimationEnd () {
            if (_onAnimationEnd != null) {
                _onAnimationEnd();
            }
            _onEndAnimationUe.Invoke();
            gameObject.SetActive (false);
        }
    }
}
