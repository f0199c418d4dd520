/*
 * Draws a scaled top-down picture of a RayCastMap, using a Texture of grey cells shaded by floor
 * height under a Canvas that holds one Image per object. The texture is created on Loaded from the
 * control's Width and Height, so UpdateMap does nothing before then. Setting Map redraws the cells
 * and moves the event subscriptions to the new map. Update positions each map object and then the
 * player, creating their Images lazily and caching them in a dictionary that ObjectRemoved prunes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using Sytarix.SL.GameCore;
using System.Collections.Generic;
namespace Sytarix.SL.GameCore.RayCaster
{
    public class RayCastTopView : Control, IGameObject
    {
        private Image _mapImage;
        private Canvas _topViewCanvas;
        private Texture _mapTexture;
        private RayCastMap _map;
        private Dictionary<RayCastObject, UIElement> _objectElements = new Dictionary<RayCastObject, UIElement>();
        public RayCastTopView()
        {
            // The template is parsed from an embedded XAML resource and applied at once, so the
            // template parts exist before Loaded runs.
            Template = (ControlTemplate)XamlReader.Load(ResourceHelper.GetResourceString(typeof(RayCastTopView), "RayCastTopView.xml"));
            ApplyTemplate();
            Loaded += new RoutedEventHandler(RayCastTopView_Loaded);

        }
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // These names must match elements in the template resource; a missing part leaves the
            // field null.
            _topViewCanvas = (Canvas)GetTemplateChild("topViewCanvas");
            _mapImage = (Image)GetTemplateChild("mapImage");
        }
        void RayCastTopView_Loaded(object sender, RoutedEventArgs e)
        {
            // The texture gets one pixel per unit of the control's declared Width and Height.
            _mapTexture = new Texture((int)Width, (int)Height);
            _mapImage.Source = _mapTexture;
            UpdateMap();
        }
        public Point PlayerPosition { get; set; }
        public RayCastMap Map
        {
            get { return _map; }
            set
            {
                if (value != _map)
                {
                    // The old map's handlers are detached before the new map's are attached.
                    if (_map != null)
                    {
                        _map.ObjectAdded -= new EventHandler<RayCastObjectEventArgs>(Map_ObjectAdded);
                        _map.ObjectRemoved -= new EventHandler<RayCastObjectEventArgs>(Map_ObjectRemoved);
                    }
                    _map = value;
                    // If this runs before Loaded, the texture is still null and UpdateMap returns
                    // early; Loaded draws the map later.
                    UpdateMap();
                    if (_map != null)
                    {
                        _map.ObjectAdded += new EventHandler<RayCastObjectEventArgs>(Map_ObjectAdded);
                        _map.ObjectRemoved += new EventHandler<RayCastObjectEventArgs>(Map_ObjectRemoved);
                    }
                }
            }
        }
        void Map_ObjectRemoved(object sender, RayCastObjectEventArgs e)
        {
            UIElement element;
            // Only objects already drawn by Update have an element, so other objects are ignored.
            if (_objectElements.TryGetValue(e.GameObject, out element))
            {
                _topViewCanvas.Children.Remove(element);
                _objectElements.Remove(e.GameObject);
            }
        }
        void Map_ObjectAdded(object sender, RayCastObjectEventArgs e)
        {
        }
        public virtual void Update(double elapsedTime)
        {
            if (Map == null) { return; }
            // Cell sizes are truncated to whole pixels: a Width of 200 with 16 columns gives 12 px
            // per column, so the maze spans 192 px.
            int columnWidth = (int)(Width / Map.Columns);
            int rowHeight = (int)(Height / Map.Rows);
            int mazeWidth = columnWidth * Map.Columns;
            int mazeHeight = rowHeight * Map.Rows;
            foreach (RayCastObject o in Map.Objects)
            {
                ShowObject(columnWidth, rowHeight, mazeWidth, mazeHeight, o);
            }
            ShowObject(columnWidth, rowHeight, mazeWidth, mazeHeight, Map.Player);

        }
        private void ShowObject(int columnWidth, int rowHeight, int mazeWidth, int mazeHeight, RayCastObject gameObject)
        {
            // Positions use 64 world units per cell and are normalised to 0..1 across the map; X
            // 320 on a 10-column map gives 0.5.
            double x = gameObject.Position.X / (Map.Columns * 64);
            double y= gameObject.Position.Y / (Map.Rows * 64);
            Image mapElement;
            UIElement uiElement;
            if (!_objectElements.TryGetValue(gameObject, out uiElement))
            {
                mapElement = new Image();
                // The sprite is half a cell (>>1) scaled by the object's MapScale.
                mapElement.Width = (columnWidth>>1) * gameObject.MapScale.Width;
                mapElement.Height = (rowHeight>>1) * gameObject.MapScale.Height;
                mapElement.RenderTransformOrigin = new Point(mapElement.Width, mapElement.Height);

                _objectElements[gameObject] = mapElement;
                _topViewCanvas.Children.Add(mapElement);
            }
            else
            {
                // The cache only holds Images created above, so this cast succeeds.
                mapElement = uiElement as Image;
            }
            // A null texture leaves whatever Source the element already had.
            if (gameObject.Texture != null)
            {
                mapElement.Source = gameObject.Texture;
            }
            // Subtracting a quarter cell centres a half-cell sprite on the position when MapScale
            // is 1.
            Canvas.SetLeft(mapElement, (int)(x * mazeWidth)-(columnWidth>>2));
            Canvas.SetTop(mapElement, (int)(y * mazeHeight)-(rowHeight>>2));
        }
        private void UpdateMap()
        {
            if (Map == null || _mapTexture == null) { return; }
            // Clearing the cache along with the canvas makes the next Update recreate every
            // object's Image.
            _topViewCanvas.Children.Clear();
            _objectElements.Clear();
            int columnWidth = (int)(Width / Map.Columns);
            int rowHeight = (int)(Height / Map.Rows);
            for (int row = 0; row < Map.Rows; row++)
            {
                for (int column = 0; column < Map.Columns; column++)
                {
                    int floorHeight = Map.GetCell(row, column).FloorHeight;
                    // Higher floors are darker: FloorHeight 51 gives a shade of 0.8 and a channel
                    // value of 204, while 255 gives black.
                    double shade = (255 - floorHeight) / 255.0;
                    // This is opaque grey, with the same value in red, green and blue; unchecked
                    // lets the 0xFF000000 alpha become a negative int.
                    int color = unchecked((int)0xFF000000) | (int)(255 * shade) << 16 | (int)(255 * shade) << 8 | (int)(255 * shade);
                    int offsetX = column * columnWidth;
                    int offsetY = row * rowHeight;
                    // This is the index of the cell's top-left pixel in the row-major pixel array.
                    int offset = offsetY * _mapTexture.Width + offsetX;
                    for (int y = 0; y < rowHeight; y++)
                    {
                        for (int x = 0; x < columnWidth; x++)
                        {
                            _mapTexture.Pixels[offset + x] = color;
                        }
                        offset += _mapTexture.Width;
                    }
                }
            }
            _mapTexture.Invalidate();
        }
    }
}
