/*
 * Builds a tower of figures as rings stacked around a parent transform. Generate destroys the
 * previous figures. Then, for each row, it fires the step-level callbacks (which subclasses use to
 * change the figure count and radius), sizes the platforms on the first row and calls CreateLevel.
 * CreateLevel places, scales, turns and colors each figure, then announces it through the
 * add-figure callbacks. The setters let other code supply the prefabs, parent, platforms, height,
 * row size and colors before Generate runs, either from OnEnable when auto-generate is on or
 * through an explicit call.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Weltelio
{
    public class GenerationTower : MonoBehaviour
    {
        [Header(" - Settable fields")]
        [Tooltip("Префабы фигур, которые можно окрасить в цвет")]
        [SerializeField] private List<Figure> _figurePrefabs;
        [Tooltip("Количество фигур в строке")]
        [SerializeField] private int _figureCountInRow;
        [Tooltip("Радиус фигуры")]
        [SerializeField] private float _radiusFigure;
        [Tooltip("Высота фигуры")]
        [SerializeField] private float _heightFigure;
        [Tooltip("Полная высота башни")]
        [SerializeField] private int _fullHeight;

        [Header(" - Settable fields from Code")] 
        [Tooltip("Родитель фигур. Содержимое, где они находятся")]
        [SerializeField] private Transform _parent;
        [SerializeField] private Transform _cylinderPlatform;
        [SerializeField] private Transform _cylinderPlatformColliderDestroyerFigures;
        
        [Space]
        
        [SerializeField] private GameLevelType _gameLevelType;
        
        [Header("Settings")] 
        [Tooltip("Если true, то башня генерируется при включении объекта. Если false, то генерация запускается из кода.")]
        [SerializeField] private bool _autoGenerate;
        
        [Header(" = Debug fields")]
        [SerializeField] private float _radius;
        /// <summary>
        /// Figure count of the row being built; Generate resets it from _figureCountInRow, and
        /// subclasses can change it.
        /// </summary>
        [SerializeField] protected int _currentFigureCountInRow;
        private Action<Figure> _onAddFigure;
        private Action _onStepLevelHeightAction;
        private Action<Figure> _onCreatedFigure;
        
        public int Height => _fullHeight;
        public float HeightObject => _heightFigure;

        /// <summary>
        /// Values passed through the setters after the object is enabled are not used by this pass.
        /// </summary>
        private void OnEnable()
        {
            if (_autoGenerate)
            {
                Generate();
            }
        }

        public void SetHeight(int value)
        {
            _fullHeight = value;
        }
        
        public void SetGameLevelType(GameLevelType value)
        {
            _gameLevelType = value;
        }

        public void SetParent(Transform value)
        {
            _parent = value;
        }
        
        public void SetCylinderPlatform(Transform value)
        {
            _cylinderPlatform = value;
        }
        
        public void SetCylinderPlatformColliderDestroyerFigures(Transform value)
        {
            _cylinderPlatformColliderDestroyerFigures = value;
        }
        
        public void SetFigureCountInRow(int value)
        {
            _figureCountInRow = value;
        }
        
        public void ClearListFigurePrefabs()
        {
            _figurePrefabs.Clear();
        }

        public void AddFigurePrefab(Figure figure)
        {
            _figurePrefabs.Add(figure);
        }
        
        public void AddFigurePrefabs(List<Figure> figures)
        {
            _figurePrefabs.AddRange(figures);
        }

        protected virtual void CreateLevel(int level, int objectCountInLevel)
        {
            // Odd rows are turned by _radiusFigure radians, so their figures sit staggered over
            // the gaps of the row below; even rows get no offset.
            float plusAngleByLevel = level % 2 * _radiusFigure;
            float y = level * _heightFigure;
            // Figures are scaled uniformly to the figure diameter.
            float scale = _radiusFigure * 2;
            Vector3 localScale = new Vector3(scale, scale, scale);
            
            for (int i = 0; i < objectCountInLevel; i++)
            {
                Vector3 position = GetPositionByCircle(i, _radius, objectCountInLevel, y, plusAngleByLevel);

                // Prefab and color are drawn independently and uniformly; an empty prefab list or
                // color list makes the indexing throw.
                int randomIndex = Random.Range(0, _figurePrefabs.Count);
                Figure figure = Instantiate(_figurePrefabs[randomIndex], _parent);
                
                Transform figureTransform = figure.transform;
                figureTransform.localScale = localScale;
                figureTransform.localPosition = position;

                // Aims at the parent's centre at the figure's own height, so each figure faces
                // inward with no tilt.
                Vector3 lookPosition = _parent.position;
                lookPosition.y = figureTransform.position.y;
                figure.transform.LookAt(lookPosition);
                
                int randomColorSettingsIndex = Random.Range(0, _gameLevelType.Colors.Count);
                figure.SetMaterial(_gameLevelType.Colors[randomColorSettingsIndex]);
                
                OnAddFigure(figure);
            }
        }

        public void AddOnAddFigure(Action<Figure> callback)
        {
            _onAddFigure += callback;
        }

        public void RemoveOnAddFigure(Action<Figure> callback)
        {
            if (_onAddFigure != null)
            {
                _onAddFigure -= callback;
            }
        }

        private void OnAddFigure(Figure figure)
        {
            if (_onAddFigure != null)
            {
                _onAddFigure(figure);
            }
        }
        
        public void AddOnStepLevelHeightAction(Action callback)
        {
            _onStepLevelHeightAction += callback;
        }

        public void RemoveOnStepLevelHeightAction(Action callback)
        {
            if (_onStepLevelHeightAction != null)
            {
                _onStepLevelHeightAction -= callback;
            }
        }

        public void OnStepLevelHeightAction()
        {
            if (_onStepLevelHeightAction != null)
            {
                _onStepLevelHeightAction();
            }
        }
        
        public void Generate()
        {
            Clear();

            _currentFigureCountInRow = _figureCountInRow;
            
            UpdateRadius(_currentFigureCountInRow);
            
            for (int i = 0; i < _fullHeight; i++)
            {
                // Runs before every row, row 0 included, so a subclass that shrinks rows does so
                // before the first row too; the pyramid with 12 builds rows of 11, 10, 9 and so
                // on.
                OnStepLevelHeightAction();
                
                if (i == 0)
                {
                    // Platform diameter is the ring diameter plus three figure radii, and the
                    // destroyer collider is six radii smaller; radius 2 with _radiusFigure 0.5
                    // gives 5.5 and 2.5. Only the first row's radius is used.
                    float value = _radius * 2 + _radiusFigure * 3;
                    _cylinderPlatform.localScale = new Vector3(value, _cylinderPlatform.localScale.y, value);
                    value -= _radiusFigure * 6;
                    _cylinderPlatformColliderDestroyerFigures.localScale = new Vector3(
                        value, _cylinderPlatformColliderDestroyerFigures.localScale.y, value);
                }
                
                CreateLevel(i, _currentFigureCountInRow);
            }
        }

        protected void UpdateRadius(int figureCountInRow)
        {
            // Makes the circumference equal the figure count times the figure diameter, so
            // neighbours touch: 12 figures of radius 0.5 give 6/π ≈ 1.91. A count of zero or less
            // gives no positive radius, and CreateLevel then places nothing.
            _radius = figureCountInRow * _radiusFigure / Mathf.PI;
        }
        
        private void Clear()
        {
            // Each figure's left-callbacks are cleared before it is destroyed. Destroy takes
            // effect at the end of the frame, so the loop still visits every child.
            foreach (Transform child in _parent)
            {
                Figure figure = child.GetComponent<Figure>();
                if (figure != null)
                {
                    figure.ClearOnLeftActions();
                }
                Destroy(child.gameObject);
            }
        }
        
        private Vector3 GetPositionByCircle(int index, float radius, int objectCount, float y, float plusAngleByLevel)
        {
            // The angle steps by 2π/objectCount from the row offset; with 4 figures and no offset,
            // figures land at 0, 90, 180 and 270 degrees in the x-z plane.
            float angle = index * Mathf.PI * 2f / objectCount + plusAngleByLevel;
            return new Vector3(Mathf.Cos(angle) * radius, y, Mathf.Sin(angle) * radius);
        }

        public void AddOnCreatedFigure(Action<Figure> callback)
        {
            _onCreatedFigure += callback;
        }

        public void RemoveOnCreatedFigure(Action<Figure> callback)
        {
            if (_onCreatedFigure != null)
            {
                _onCreatedFigure -= callback;
            }
        }

        protected void OnCreatedFigure(Figure figure)
        {
            if (_onCreatedFigure != null)
            {
                _onCreatedFigure(figure);
            }
        }
    }
}
