/*
 * Shows a countdown panel that offers extra balls for a rewarded video. Run fills in the text and
 * starts a coroutine that drains the progress image over _durationTime and then calls the cancel
 * callback. The cancel button only jumps the timer to its end. The reward button plays the video
 * with the reward callback and leaves the countdown running.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Weltelio
{
    public class GameOverPanelUI : MonoBehaviour
    {
        [SerializeField] private string _text;
        [SerializeField] private Text _textUi;
        [SerializeField] private Image _progressImage;
        [SerializeField] private float _durationTime;
        private Action _callbackCancel;
        private Action _callbackOnEndReward;
        private float _timeLapse;
        private Coroutine _coroutine;

        public void Run(Action callbackCancel, Action callbackOnEndReward, int addBallCount)
        {
            // Each "{ballCount}" placeholder in the serialized text is replaced with the number
            // passed in.
            _textUi.text = _text.Replace("{ballCount}", addBallCount.ToString());
            Debug.Log("Run");
            _coroutine = StartCoroutine(ExecuteIe(callbackCancel, callbackOnEndReward));
        }

        /// <summary>
        /// The lines before the first yield run inside StartCoroutine, so both callbacks are stored
        /// before Run returns.
        /// </summary>
        private IEnumerator ExecuteIe(Action callbackCancel, Action callbackOnEndReward)
        {
            _callbackCancel = callbackCancel;
            _callbackOnEndReward = callbackOnEndReward;

            Debug.Log($"Time 1 = {Time.time}");
            _timeLapse = 0;
            while (_timeLapse < _durationTime)
            {
                _timeLapse += Time.deltaTime;
                UpdateProgressImage();
                yield return null;
            }
            Debug.Log($"Time 2 = {Time.time}");
            
            if (_callbackCancel != null)
            {
                _callbackCancel();
            }
        }

        private void UpdateProgressImage()
        {
            // Fill runs from 1 down toward 0; with _durationTime 5 and 2 seconds elapsed it is
            // 0.6.
            _progressImage.fillAmount = 1 - _timeLapse / _durationTime;
        }
        
        public void OnClickCancelReward()
        {
            _timeLapse = _durationTime;
        }
        
        public void OnClickGetReward()
        {
            AdvertisingManager.Instance.ShowRewardedVideo(_callbackOnEndReward);
        }
    }
}
