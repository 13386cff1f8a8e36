/*
 * Keeps a vibration toggle in step with Vibration.IsEnabled and with a setting stored in
 * PlayerPrefs.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Weltelio
{
    public class GamePanelUI : MonoBehaviour
    {
        [SerializeField] private Toggle _vibrationToggle;

        private void Start()
        {
            _vibrationToggle.isOn = GetValueVibration();
        }

        public void OnClickVibrationButton(Toggle toggle)
        {
            bool value = toggle.isOn;
            Vibration.IsEnabled = value;
            //Внутри поменяет состояние
            SetValueVibration(value);
        }

        private void SetValueVibration(bool state)
        {
            // The value is stored inverted, with 0 meaning enabled, so a key that was never
            // written reads back as enabled.
            PlayerPrefs.SetInt("VibrationState", Convert.ToInt16(!state));
        }

        private bool GetValueVibration()
        {
            return !Convert.ToBoolean(PlayerPrefs.GetInt("VibrationState"));
        }
    }
}
