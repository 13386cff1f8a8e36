using TMPro;
using UnityEngine;

namespace Weltelio
{
    /// <summary>
    /// Runs the level: hands the level type to the tower, the step controller and the thrower, keeps
    /// the ball count, and answers the tap-to-start prompt, the last ball, the game-over panel and the
    /// end of the tower's steps.
    /// </summary>
    public class GameLevelController : MonoBehaviour
    {
        [Header("Settable fields")]
        [SerializeField] private GameLevelType _gameLevelType;
        [SerializeField] private int _figuresRowCountOnStep;
        [SerializeField] private int _startBallCount;
        [SerializeField] private int _addBallCountByReward;
        [Space]
        [SerializeField] private GenerationTower _generationTower;
        [SerializeField] private TowerStepController _towerStepController;
        [SerializeField] private ThrowBallController _throwBallController;
        [SerializeField] private SkyBoxAndFog _skyBoxAndFog;
        [Space]
        [SerializeField] private TapToStartButtonController _tapToStart;
        [SerializeField] private TextMeshProUGUI _ballCountText;
        [SerializeField] private WaitAfterThrowLastBall _waitAfterThrowLastBall;
        [SerializeField] private GameOverPanelUI _gameOverPanel;
        [SerializeField] private LevelIsCompleteUI _levelIsComplete;

        [Header("Debug fields")]
        [SerializeField] private int _ballCount;

        public static GameLevelController Instance { get; private set; }

        public int Steps => _gameLevelType.Steps;
        public int BallCount => _ballCount;

        /// <summary>
        /// Throwing the last ball starts the wait; the game-over panel follows unless the level is
        /// complete first.
        /// </summary>
        public static void ChangeBallCount(int value)
        {
            Instance._ballCount += value;
            Instance._ballCountText.text = Instance._ballCount.ToString();
            if (value < 0 && Instance._ballCount == 0)
            {
                Instance._waitAfterThrowLastBall.gameObject.SetActive(true);
                Instance._waitAfterThrowLastBall.Run();
            }
        }

        public void SetEnableBallCountText(bool value)
        {
            _ballCountText.gameObject.SetActive(value);
        }

        private void Awake()
        {
            Instance = this;
            // Wired once: the step controller subscribes to the tower on every call.
            _towerStepController.SetGenerationTower(_generationTower);
            _towerStepController.SetThrowBallController(_throwBallController);
            _towerStepController.AddOnEndTowerSteps(OnEndTowerSteps);
            _waitAfterThrowLastBall.AddOnAnimationEnd(OnEndWaitAfterThrowLastBall);
        }

        private void Start()
        {
            StartLevel();
        }

        private void StartLevel()
        {
            _levelIsComplete.gameObject.SetActive(false);
            _gameOverPanel.gameObject.SetActive(false);
            _throwBallController.ClearNextBall();

            _generationTower.SetGameLevelType(_gameLevelType);
            _generationTower.SetHeight(_gameLevelType.Steps * _figuresRowCountOnStep);
            _towerStepController.SetGameLevelType(_gameLevelType);
            _towerStepController.SetFiguresRowCountOnStep(_figuresRowCountOnStep);
            _throwBallController.SetGameLevelType(_gameLevelType);

            _generationTower.Generate();
            _towerStepController.ClearPlaneBaseY();

            RenderSettings.skybox = _skyBoxAndFog.SkyBox;
            RenderSettings.fogColor = _skyBoxAndFog.FogColor;

            _tapToStart.gameObject.SetActive(true);
            _ballCount = _startBallCount;
            _ballCountText.text = _ballCount.ToString();
            SetEnableBallCountText(false);
        }

        public void OnClickTapToStart()
        {
            _tapToStart.gameObject.SetActive(false);
            _towerStepController.RunStep(0);
            _throwBallController.StartLevel();
        }

        private void OnEndWaitAfterThrowLastBall()
        {
            _gameOverPanel.gameObject.SetActive(true);
            _gameOverPanel.Run(StartLevel, OnEndReward, _addBallCountByReward);
        }

        private void OnEndReward()
        {
            // Hiding the panel stops its countdown, so the cancel does not follow the reward.
            _gameOverPanel.gameObject.SetActive(false);
            ChangeBallCount(_addBallCountByReward);
            _throwBallController.NextRandomBall();
        }

        private void OnEndTowerSteps()
        {
            if (_waitAfterThrowLastBall.gameObject.activeSelf)
            {
                _waitAfterThrowLastBall.Stop();
            }
            _throwBallController.ClearNextBall();
            _levelIsComplete.gameObject.SetActive(true);
        }
    }
}
