/*
 * Takes the player down a generated tower one step, a band of rows, at a time. It collects every
 * figure the generator reports. RunStep moves the base plane and glides the camera target to the
 * step; StepToActive then greys out figures below the step, gives the rest a left-callback and
 * starts polling. Each figure that leaves checks how empty the step's lower floors are; once they
 * are thin enough, a flag lets the poll coroutine start the next step. Going past the last step
 * fires the end callbacks instead. Steps count from the top, so step 0 is the highest band.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Weltelio
{
    public class TowerStepController : MonoBehaviour
    {
        [Header("Settable fields")] 
        [SerializeField] private Material _disableMaterial;
        [SerializeField] private CameraController _cameraController;
        [SerializeField] private Transform _planeBaseOnStep;
        [SerializeField] private float _moveSpeedTargetPositionCameraForSeconds = 1f;
        
        [Header("Settable fields from Code")]
        [SerializeField] private GenerationTower _generationTower;
        [SerializeField] private ThrowBallController _throwBallController;
        [SerializeField] private int _countBombInStep;
        
        [SerializeField] private GameLevelType _gameLevelType;
        
        [Header("Debug fields")]
        [Tooltip("Текущий шаг, в расчете от _numberLevelsFigures")]
        [SerializeField] private int _step;
        [Tooltip("Количество этажей с фигурами")]
        [SerializeField] private int _figuresRowCountOnLevel;
        [Tooltip("Высота фигур")]
        [SerializeField] private float _sizeHeightFigures;
        [SerializeField] private float _disableMassFigure;
        [SerializeField] private List<Figure> _figures;
        /// <summary>
        /// Active figures of the current step that have not yet been reported as left.
        /// </summary>
        [SerializeField] private int _leftFigures;
        [SerializeField] private int _leftFiguresForNextStep;
        [SerializeField] private int _startAmountFiguresOnFirstFloor;
        /// <summary>
        /// World y of the current step's lowest floor, truncated to int; floor numbers in
        /// GetAmountFiguresOnRelativeFloor count from it.
        /// </summary>
        [SerializeField] private int _firstFloorY;
        
        private Coroutine _updateIeCoroutine;
        private int _nextStep;
        private bool _waitingRunNextStep;
        private bool _goToNextStep;
        private Coroutine _moveCoroutine;
        private bool _isMovedCamera;

        private Action _onEndTowerSteps;
        private Action _onNextStep;

        public int Step => _step;

        public void SetGameLevelType(GameLevelType value)
        {
            _gameLevelType = value;
        }

        public void SetFiguresRowCountOnStep(int value)
        {
            _figuresRowCountOnLevel = value;
        }
        
        public void SetGenerationTower(GenerationTower value)
        {
            _generationTower = value;
            _sizeHeightFigures = value.HeightObject;
            // Figures are collected only through this subscription, so it has to be set before the
            // tower is generated.
            _generationTower.AddOnAddFigure(OnAddFigure);
        }
        
        public void SetThrowBallController(ThrowBallController value)
        {
            _throwBallController = value;
        }

        private void OnAddFigure(Figure figure)
        {
            _figures.Add(figure);
            // The list drops each figure when that figure's destroy callback fires.
            figure.AddOnDestroy(() =>
            {
                _figures.Remove(figure);
            });
        }

        public bool IsHaveFiguresByMaterial(Material material)
        {
            foreach (Figure figure in _figures)
            {
                // Compares colors rather than material references, and counts only active figures
                // that have not left.
                if (figure.State && !figure.IsLeft && figure.MeshRenderer.material.color == material.color)
                {
                    return true;
                }
            }
            return false;
        }
        
        public int FigureCount()
        {
            return _figures.Count;
        }

        public void RunStep(int value)
        {
            // Any value past the last step ends the tower and skips the step-change callbacks;
            // with 5 steps, a value of 5 ends it.
            if (value > GameLevelController.Instance.Steps - 1)
            {
                OnEndTowerSteps();
                return;
            }
            OnNextStep();
            
            _step = value;
            
            if (_step == 0)
            {
                _nextStep = _step;
            }
            
            Run();
            _waitingRunNextStep = false;
        }

        #region Calculation

        public int GetAmountFiguresOnRelativeFloor(int numberFloor)
        {
            int sum = 0;
            // Only height matters: x and z are zeroed below, so the distance is |y − floorY| and
            // must be under 0.2. With figure height 1 and first floor at 12, floor 2 counts active
            // figures with y between 13.8 and 14.2.
            Vector3 floorVector = new Vector3(0, numberFloor * _sizeHeightFigures + _firstFloorY, 0);
            foreach (Figure figure in _figures)
            {
                if (figure.State)
                {
                    Vector3 figureVector = figure.transform.position;
                    figureVector.x = 0;
                    figureVector.z = 0;
                    
                    if (Vector3.Distance(figureVector, floorVector) < 0.2f)
                    {
                        sum++;
                    }
                }
            }
            
            return sum;
        }

        public int GetStartAmountFiguresOnFirstFloor()
        {
            return _startAmountFiguresOnFirstFloor;
        }

        private void UpdateStartAmountFiguresOnFirstFloor()
        {
            _startAmountFiguresOnFirstFloor = GetAmountFiguresOnRelativeFloor(0);
        }

        #endregion

        private void Update()
        {
        }
        
        #region Run

        /// <summary>
        /// The camera target sits above the step's base by 1.5 figure heights plus a quarter of the
        /// step's rows; 4 rows of height 1 over base 16 give 18.5.
        /// </summary>
        private float GetCameraTargetY(int iMinY) => iMinY + _sizeHeightFigures * (_figuresRowCountOnLevel / 4f + 1.5f);

        private void Run()
        {
            if (_moveCoroutine != null)
            {
                StopCoroutine(_moveCoroutine);
            }
            
            _throwBallController.SetHaveBusters(_countBombInStep);
            
            // Truncated to int, like the other uses of GetMinY here, so the plane, the camera and
            // the floor counting share one base height.
            int iMinY = (int)GetMinY(_step);

            Vector3 planeBasePosition = _planeBaseOnStep.transform.position;
            planeBasePosition.y = iMinY;
            _planeBaseOnStep.transform.position = planeBasePosition;

            float y = GetCameraTargetY(iMinY);
            
            _moveCoroutine = StartCoroutine(MoveTargetPositionCameraOnPositionSelectLevel(
                new Vector3(0, y, 0), StepToActive));
        }

        private float GetMinY(int step)
        {
            float fullHeight = _generationTower.Height * _generationTower.HeightObject;      // Высота башни без смещения по Y
            float fullHeightStep = _generationTower.HeightObject * _figuresRowCountOnLevel; // Высота шага
            // Steps count down from the tower top: 20 rows of height 1 at y 0, with 4 rows per
            // step, give base 16 for step 0 and 12 for step 1.
            return _generationTower.transform.position.y + (fullHeight - fullHeightStep * (step + 1));
        }

        public void ClearPlaneBaseY()
        {
            int minY = (int)GetMinY(_gameLevelType.Steps - 1);
            float y = GetCameraTargetY(minY);
            Debug.Log($"iMinY = {minY}; y = {y}");
            // Moves the camera target straight to the last step's position, with no glide.
            _cameraController.Target.position = new Vector3(0, y, 0);
        }

        private void SetPlaneBaseY(int y = 0)
        {
            Vector3 planeBasePosition = _planeBaseOnStep.transform.position;
            planeBasePosition.y = y;
            _planeBaseOnStep.transform.position = planeBasePosition;
        }

        private void StepToActive()
        {
            int firstFloorY = (int)GetMinY(_step); // Высота первого этажа
            _firstFloorY = firstFloorY;
            SetPlaneBaseY(firstFloorY);
            _leftFigures = 0;
            
            foreach (Figure figure in _figures)
            {
                if (figure == null)
                {
                    continue;
                }
                
                if (figure.IsLeft)
                {
                    continue;
                }
                
                // Rounding before the compare lets a figure at 15.6 count as on floor 16; anything
                // lower is disabled with _disableMaterial and _disableMassFigure.
                if ((int)Mathf.Round(figure.transform.position.y) < firstFloorY)
                {
                    figure.SetActiveState(false, _disableMaterial, _disableMassFigure);
                    continue;
                }
                
                figure.SetActiveState(true, null, 0);

                // Removing first keeps a figure that stays active across steps from being
                // subscribed twice.
                figure.RemoveOnLeft(FigureOnLeft);
                figure.AddOnLeft(FigureOnLeft);
                _leftFigures++;
            }

            // Taken after activation, so the thresholds in FigureOnLeft compare against this
            // step's own bottom floor.
            UpdateStartAmountFiguresOnFirstFloor();

            if (_updateIeCoroutine != null)
            {
                StopCoroutine(_updateIeCoroutine);
            }
            _updateIeCoroutine = StartCoroutine(UpdateIe());
        }

        private void RemoveOnLeftForAllFigures()
        {
            foreach (Figure figure in _figures)
            {
                figure.RemoveOnLeft(FigureOnLeft);
            }
        }

        private void FigureOnLeft()
        {
            _leftFigures--;
            
            int startFloor0 = GetStartAmountFiguresOnFirstFloor();
            int floor3 = GetAmountFiguresOnRelativeFloor(3);
            int floor2 = GetAmountFiguresOnRelativeFloor(2);
            int floor1 = GetAmountFiguresOnRelativeFloor(1);
            
            // The next step starts when floor 3 above the base is empty, floor 2 holds under half
            // and floor 1 under three quarters of the bottom floor's starting count; a start of 12
            // means floor 2 below 6 and floor 1 below 9. Floor 0 itself is not checked.
            if (floor3 == 0 && floor2 < startFloor0 * 2f / 4f && floor1 < startFloor0 * 3f / 4f)
            {
                // Unsubscribing stops further leaves from triggering this again before the next
                // step hands out callbacks anew.
                RemoveOnLeftForAllFigures();
                _goToNextStep = true;
            }
        }

        private IEnumerator UpdateIe()
        {
            // Polls each frame instead of acting inside FigureOnLeft, so the step change runs from
            // this coroutine.
            while (!_goToNextStep)
            {
                yield return null;
            }
            
            _goToNextStep = false;
            
            _nextStep = _step + 1;
            
            RunStep(_nextStep);
        }

        public bool IsMovedCamera => _isMovedCamera;

        private IEnumerator MoveTargetPositionCameraOnPositionSelectLevel(Vector3 targetPosition, Action callback)
        {
            // Polling stops while the camera moves, so no step change starts mid-transition;
            // StepToActive restarts it at the end.
            if (_updateIeCoroutine != null)
            {
                StopCoroutine(_updateIeCoroutine);
            }
            
            _isMovedCamera = true;
            // MoveTowards lands exactly on the target, so the loop ends. Each frame moves
            // 1/_moveSpeedTargetPositionCameraForSeconds units regardless of frame time, which is
            // 1 unit per frame at the default of 1.
            while (Vector3.Distance(_cameraController.Target.position, targetPosition) > float.Epsilon)
            {
                _cameraController.Target.position = Vector3.MoveTowards(_cameraController.Target.position, targetPosition,
                    1 / _moveSpeedTargetPositionCameraForSeconds);
                yield return null;
            }
            // While _isMovedCamera is true, ThrowBallController ignores clicks.
            GameLevelController.Instance.SetEnableBallCountText(true);
            _isMovedCamera = false;
            callback();
        }

        public void AddOnEndTowerSteps(Action callback)
        {
            _onEndTowerSteps += callback;
        }

        public void RemoveOnEndTowerSteps(Action callback)
        {
            if (_onEndTowerSteps != null)
            {
                _onEndTowerSteps -= callback;
            }
        }

        public void OnEndTowerSteps()
        {
            if (_onEndTowerSteps != null)
            {
                _onEndTowerSteps();
            }
        }

        public void AddOnNextStep(Action callback)
        {
            _onNextStep += callback;
        }

        public void RemoveOnNextStep(Action callback)
        {
            if (_onNextStep != null)
            {
                _onNextStep -= callback;
            }
        }

        public void OnNextStep()
        {
            if (_onNextStep != null)
            {
                _onNextStep();
            }
        }

        #endregion
    }
}
