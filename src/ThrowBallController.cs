/*
 * Turns clicks on the play area into thrown balls. A preview ball spins at the spawn point under
 * the camera. A click that is not part of a camera drag or step transition raycasts to a target,
 * detaches the preview, charges one ball from the level count and launches it on a ballistic arc.
 * While balls remain, the next preview is then prepared. A preview is either a colored ball
 * matching a color still on the tower or, while the buster allowance lasts, a random buster
 * prefab.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace Weltelio
{
    public class ThrowBallController : MonoBehaviour, IPointerClickHandler
    {
        [Header("Settable fields")] 
        [SerializeField] private Camera _camera;
        [SerializeField] private LayerMask _layerMask;
        [SerializeField] private Image _imageClickArea;
        [Space]
        [SerializeField] private TowerStepController _towerStepController;
        [SerializeField] private MoveCameraControllerUI _moveCameraController;
        [Space]
        [SerializeField] private Transform _spawn;
        [SerializeField] private float _angleInDegrees;
        [SerializeField] private Transform _target;
        [Space]
        [SerializeField] private Ball _ballColorPrefab;
        [SerializeField] private List<Ball> _ballBustersPrefabs;
        [Space] 
        [SerializeField] private float _maxAngularSpeedBallByThrow;
        [Space]
        [SerializeField] private Vector2 _minAngularSpeedNextBall;
        [SerializeField] private Vector2 _maxAngularSpeedNextBall;
        
        [Header("Debug fields")]
        [SerializeField] private GameLevelType _gameLevelType;
        [SerializeField] private Ball _nextBallPrefab;
        [SerializeField] private List<Ball> _listActiveBalls;
        /// <summary>
        /// Busters that may still be offered; TowerStepController sets this for each step, and each
        /// buster drawn counts it down.
        /// </summary>
        [SerializeField] private int _haveBusters;
        /// <summary>
        /// Preview ball waiting at the spawn; null between taking it for a throw and creating the
        /// next one.
        /// </summary>
        private Ball _nextBall;
        
        public void SetHaveBusters(int value)
        {
            _haveBusters = value;
        }

        public void SetGameLevelType(GameLevelType value)
        {
            _gameLevelType = value;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Clicks that end a camera drag, or that land while the camera moves to a new step,
            // throw nothing.
            if (_moveCameraController.IsDraging)
            {
                return;
            }
            if (_towerStepController.IsMovedCamera)
            {
                return;
            }
            ThrowBallByClick();
        }
        
        public void NextRandomBall()
        {
            if (_nextBall != null)
            {
                Destroy(_nextBall.gameObject);
            }
            
            // One extra slot beyond the colors stands for a buster and is offered only while
            // _haveBusters is positive; with 4 colors and 2 busters the draw is 0 to 4, and 4
            // picks a buster.
            const int useForColorWithoutPrefab = 1;
            int maxCount = _gameLevelType.Colors.Count;
            if (_haveBusters > 0)
            {
                maxCount += useForColorWithoutPrefab;
            }
            
            int randomIndex = Random.Range(0, maxCount);

            Material selectedColor = null;
            if (randomIndex == _gameLevelType.Colors.Count)
            {
                _nextBallPrefab = _ballBustersPrefabs[Random.Range(0, _ballBustersPrefabs.Count)];
                _haveBusters--;
            }
            else
            {
                _nextBallPrefab = _ballColorPrefab;
                selectedColor = _gameLevelType.Colors[randomIndex];

                // Если фигуры есть, то проверяем, что есть фигуры такого же цвета, чтобы не создавать шар цвета, которого нет
                if (_towerStepController.FigureCount() > 0)
                {
                    // Draws again when no active figure that has not left has this color. The
                    // recursive call returns before the instantiation below, so only the final
                    // draw creates a ball.
                    if (!_towerStepController.IsHaveFiguresByMaterial(selectedColor))
                    {
                        NextRandomBall();
                        return;
                    }
                }
            }
            
            // Created as a child of the camera, so the preview moves with it until thrown.
            _nextBall = Instantiate(_nextBallPrefab, Vector3.zero, Quaternion.identity, _camera.transform);
            
            if (selectedColor != null)
            {
                _nextBall.SetColor(selectedColor.color);
            }
            
            _nextBall.SetStatic();
            _nextBall.transform.position = _spawn.transform.position;
            _nextBall.RunAnimationBirth();
            Vector3 nextBallRandomEulerAngles = _nextBall.transform.localEulerAngles;
            nextBallRandomEulerAngles.y = Random.Range(0, 360);
            _nextBall.transform.localEulerAngles = nextBallRandomEulerAngles;
        }

        private void RotateNextBall()
        {
            if (_nextBall != null)
            {
                float deltaTime = Time.deltaTime;

                // Speeds are redrawn every frame within the min and max ranges and scaled by
                // deltaTime, so they act as degrees per second on each axis.
                float addX = Random.Range(_minAngularSpeedNextBall.x, _maxAngularSpeedNextBall.x) * deltaTime;
                float addY = Random.Range(_minAngularSpeedNextBall.y, _maxAngularSpeedNextBall.y) * deltaTime;
                
                Vector3 nextBallRandomEulerAngles = _nextBall.transform.localEulerAngles;
                nextBallRandomEulerAngles.x += addX;
                nextBallRandomEulerAngles.y += addY;
                
                _nextBall.transform.localEulerAngles = nextBallRandomEulerAngles;
            }
        }

        private void Update()
        {
            RotateNextBall();
        }

        private Ball GetNextBall()
        {
            Ball ball = _nextBall;
            // Clearing the reference hands the ball to the caller, so the following NextRandomBall
            // does not destroy the ball just thrown.
            _nextBall = null;
            return ball;
        }

        public void StartLevel()
        {
            ClearActiveBalls();
            NextRandomBall();
        }
        
        public void ClearNextBall()
        {
            if (_nextBall != null)
            {
                Destroy(_nextBall.gameObject);
                _nextBall = null;
            }
        }
        
        private void ClearActiveBalls()
        {
            if (_listActiveBalls == null)
            {
                return;
            }
            
            foreach (Ball ball in _listActiveBalls)
            {
                if (ball != null)
                {
                    ball.Destroy();
                }
            }
            _listActiveBalls = new List<Ball>();
        }
        
        private void ThrowBallByClick()
        {
            (bool result, Vector3 targetPoint) = GetCoordinatesByRaycast();
            if (result)
            {
                ThrowBallToPoint(targetPoint);
            }
        }

        private Ball GetInstantiateRandomBall(Transform parent)
        {
            Ball ball = GetNextBall();

            // Null when no preview exists, for example after the last ball was thrown, and the
            // click then does nothing.
            if (ball == null)
            {
                return null;
            }
            
            _listActiveBalls.Add(ball);
            ball.AddOnDestroy(() =>
            {
                _listActiveBalls.Remove(ball);
            });
            
            GameLevelController.ChangeBallCount(-1);
            // Reparented to the camera's parent with its world position kept, so the ball stops
            // following the camera once thrown.
            ball.transform.SetParent(Camera.main.transform.parent, true);

            // Checked after ChangeBallCount(-1); when the count is no longer positive, no new
            // preview is made.
            if (GameLevelController.Instance.BallCount > 0)
            {
                NextRandomBall();
            }

            return ball;
        }

        private void ThrowBallToPoint(Vector3 targetPoint)
        {
            Ball ball = GetInstantiateRandomBall(_spawn.transform);

            if (ball == null)
            {
                return;
            }

            ball.SetDynamic();
            Transform ballTransform = ball.transform;
            float angleInDegrees = GetAngleFromSpawnPositionToTargetPoint(_spawn.transform.position, targetPoint);
            FlightToPointByAngle(ballTransform, targetPoint, angleInDegrees);

            RotateBallByThrow(ball);
        }

        private void RotateBallByThrow(Ball ball)
        {
            float value = _maxAngularSpeedBallByThrow;
            ball.GetComponent<Rigidbody>().angularVelocity = new Vector3(Random.Range(0, value),
                Random.Range(0, value), Random.Range(0, value));
        }
        
        private float GetAngleFromSpawnPositionToTargetPoint(Vector3 spawnPosition, Vector3 targetPoint)
        {
            // Maps the target's height relative to the spawn, clamped to -12..4, linearly onto
            // 0..45 degrees. A target 4 below the spawn gives (−4+12)/16 = 0.5 and so 22.5
            // degrees; anything 4 or more above gives 45.
            float maxAngle = 45f;
            float minAngle = 0f;
            float maxY = 4f;
            float minY = -12f;
            float currentY = targetPoint.y - spawnPosition.y;
            
            if (currentY > maxY)
            {
                currentY = maxY;
            }
            else if (currentY < minY)
            {
                currentY = minY;
            }
            
            float yLengthAngle = maxY - minY;
            float timeLapse = (currentY - minY) / yLengthAngle;
            
            return Mathf.Lerp(minAngle, maxAngle, timeLapse);
        }
        
        private void FlightToPointByAngle(Transform obj, Vector3 targetPoint, float angleInDegrees)
        {
	        Vector3 targetDir = targetPoint - obj.position;

	        Vector3 targetDirNoGravity = new Vector3(targetDir.x, 0, targetDir.z); 
	        float g = Physics.gravity.y;
	        // The spawn transform serves as an aiming helper: it is turned toward the target on
	        // the horizontal plane, then pitched up by the angle, since a negative x Euler angle
	        // tilts forward upward in Unity.
	        _spawn.rotation = Quaternion.LookRotation(targetDirNoGravity, Vector3.up);
	
	        // Set throw angle in degrees
	        Vector3 tempEulerAngles = _spawn.eulerAngles;
	        tempEulerAngles.x = -angleInDegrees;
	        _spawn.eulerAngles = tempEulerAngles;
	
	        // calculate distance
	        float distance = targetDirNoGravity.magnitude;
	        // calculate height Difference 
	        float height = targetDir.y;
	        // this is the tricky bit ... ;) 
	        float angle = angleInDegrees * Mathf.Deg2Rad;
	        // Launch speed comes from the projectile equation h = d·tanθ + g·d²/(2v²cos²θ) solved
	        // for v, with g negative. For θ 45°, d 10, h 0 and g −9.81: v² = −981/(2·−10·0.5) =
	        // 98.1, so v ≈ 9.9. Abs takes the magnitude of the quotient before the root.
	        float v = Mathf.Sqrt(Mathf.Abs(g * distance * distance / (2.0f * (height - Mathf.Tan(angle) * distance) * Mathf.Pow(Mathf.Cos(angle), 2))));
	        // The velocity is set directly along the pitched spawn's forward; ThrowBallToPoint
	        // calls SetDynamic before this.
	        obj.GetComponent<Rigidbody>().velocity = _spawn.forward * v;
        }
        

        private (bool, Vector3) GetCoordinatesByRaycast()
        {
	        bool result = false;
	        Vector3 point = Vector3.zero;

	        Ray ray = GetRayByClickCamera();

	        // Only colliders in _layerMask count, at any distance; a miss returns false with the
	        // zero vector, and the click is ignored.
	        if (Physics.Raycast(ray, out RaycastHit hit, Mathf.Infinity, _layerMask))
	        {
		        point = hit.point;
		        result = true;
	        }

	        return (result, point);
        }

        private Ray GetRayByClickCamera()
        {
	       return _camera.ScreenPointToRay(Input.mousePosition);
        }
    }
}
