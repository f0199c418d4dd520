/*
 * Renders a first-person view of a grid map into a 320×240 ARGB pixel texture that is shown
 * through an Image taken from the control template. Setting Map builds the per-column angle,
 * perspective and lighting tables, and the Loaded handler allocates the pixel and depth buffers;
 * Update returns early until both steps have happened. Each Update advances every map object, then
 * paints the background, and then casts one ray per screen column across 64-unit grid cells to
 * draw a wall slice, a textured floor and a textured ceiling. After the rays it draws object
 * sprites, and a shared per-pixel depth buffer decides which of them stay visible.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Sytarix.SL.GameCore.RayCaster
{
    /// <summary>
    /// This control renders the point of view of the player in a RayCastMap.
    /// </summary>
    public class RayCastViewer : Control, IGameObject
    {
        #region Constants

        private const double PI = Math.PI;
        /// <summary>
        /// Full turn in radians, used to map the view angle onto background columns and to bring
        /// sprite angles into [0, 2π).
        /// </summary>
        private const double PI2 = 2.0 * PI;

        #endregion

        #region Member Fields

        /// <summary>
        /// Template part that displays _renderBuffer; it stays null if the template has no element
        /// named "ViewerImage".
        /// </summary>
        Image _viewerImage;
        /// <summary>
        /// Row-major pixel buffer: the pixel at screen row y and column x is at index y *
        /// _renderWidth + x.
        /// </summary>
        Texture _renderBuffer;

        RayCastMap _map;
        RayCastOptions _raycastOptions;

        /// <summary>
        /// Per-column angle offsets that are subtracted from the player angle, plus their cosines,
        /// which undo fisheye distortion when they multiply a ray's length.
        /// </summary>
        double[] _columnAngleLookup;
        double[] _cosColumnAngleLookup;

        double[] _ratioLookup;
        /// <summary>
        /// Perspective scale and light level, both indexed by fisheye-corrected distance and sized
        /// to Map.MaxViewDistance, so every index is kept below that value.
        /// </summary>
        double[] _viewerDistanceRatioLookup;
        double[] _lightingLookup;

        bool[,] _visible;
        /// <summary>
        /// Distance of whatever was last written to each pixel; int.MaxValue means nothing has been
        /// drawn there yet this frame.
        /// </summary>
        int[] _zbuffer;

        #endregion

        #region Static Fields

        /// <summary>
        /// Control template XAML, read once per type from an embedded resource and parsed again by
        /// each instance.
        /// </summary>
        private static string _controlTemplate;

        #endregion

        #region Static Constructor

        /// <summary>
        /// Static constructor of RayCastViewer.
        /// </summary>
        static RayCastViewer()
        {
            _controlTemplate = ResourceHelper.GetResourceString(typeof(RayCastViewer), "RayCastViewer.xml");
        }

        #endregion

        #region Private Fields

        // render target properties
        private int _renderWidth = 320;
        /// <summary>
        /// Derived halves: row 120 is the horizon and column 160 is the centre of view, so they
        /// must change together with the render size.
        /// </summary>
        private int _renderHeight = 240;
        private int _halfRenderWidth = 160;
        private int _halfRenderHeight = 120;

        // view and projection properties
        private double _viewVolume = Math.PI / 3.0;
        /// <summary>
        /// Horizontal field of view is π/3 (60°); the first column starts half of it to one side of
        /// the player angle.
        /// </summary>
        private double _halfViewVolume = Math.PI / 6.0;
        /// <summary>
        /// Distance to the projection plane in world units: a feature h units tall at corrected
        /// distance d covers 240 * h / d pixels, e.g. 64 units at 240 cover 64 pixels.
        /// </summary>
        private int _viewerDistance = 240;
        /// <summary>
        /// Upper limit on the eye height and the height used as the ceiling when the ceiling is
        /// projected.
        /// </summary>
        private int _maxHeight = 48;

        #endregion

        public RayCastViewer()
        {
            // The template is applied at once, so OnApplyTemplate has already set _viewerImage by
            // the time the Loaded handler uses it.
            Template = (ControlTemplate)XamlReader.Load(_controlTemplate);
            ApplyTemplate();

            Loaded += RayCastViewer_Loaded;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _viewerImage = GetTemplateChild("ViewerImage") as Image;
        }

        private void RayCastViewer_Loaded(object sender, RoutedEventArgs e)
        {
            // Buffers are created only once the control is loaded; until then _renderBuffer is
            // null and Update does nothing.
            _zbuffer = new int[_renderWidth * _renderHeight];
            _renderBuffer = new Texture(_renderWidth, _renderHeight);
            _viewerImage.Source = _renderBuffer;
        }

        #region Public Properties

        /// <summary>
        /// Gets or sets the desired <see cref="RayCastOptions"/> for this viewer.
        /// </summary>
        public RayCastOptions RayCastOptions
        {
            // Flags value; Update tests the TexturedFloor, TexturedCeiling and MultiHeightWalls
            // bits one at a time with a bitwise AND.
            get { return _raycastOptions; }
            set { _raycastOptions = value; }
        }

        /// <summary>
        /// Gets or sets the <see cref="RayCastObject"/> that represents the current view.
        /// </summary>
        public RayCastObject Player
        {
            // Forwards to Map.Player, so reading or writing it before Map is set throws a
            // NullReferenceException.
            get { return Map.Player; }
            set { Map.Player = value; }
        }

        /// <summary>
        /// Gets the <see cref="RayCastMap"/> associated with this viewer.
        /// </summary>
        public RayCastMap Map
        {
            get { return _map; }
            set
            {
                _map = value;
                // The setter dereferences the new map right away, so it must not be null, and the
                // lookup tables are rebuilt from that map's MaxViewDistance.
                _visible = new bool[Map.Rows, Map.Columns];
                InitLookups();
            }
        }

        /// <summary>
        /// Gets or sets the position of the player in the <see cref="RayCastMap"/>.
        /// </summary>
        public Point PlayerPosition
        {
            get { return Map.Player.Position; }
            set { Map.Player.Position = value; }
        }

        /// <summary>
        /// Gets or sets the angle, in radians, the player is facing within the <see cref="RayCastMap"/>.
        /// </summary>
        public double PlayerViewAngle
        {
            get { return Map.Player.Angle; }
            set { Map.Player.Angle = value; }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Moves the current <see cref="RayCastObject"/> forward a specified distance.
        /// </summary>
        /// <param name="distance">The distance to move the object.</param>
        public void MoveForward(double distance)
        {
            Move(distance);
        }

        /// <summary>
        /// Moves the current <see cref="RayCastObject"/> backward a specified distance.
        /// </summary>
        /// <param name="distance">The distance to move the object.</param>
        public void MoveBackward(double distance)
        {
            Move(-distance);
        }

        /// <summary>
        /// Moves the current <see cref="RayCastObject"/> in the direction it is facing a specified amount.
        /// </summary>
        /// <param name="distance">The distance to move the object.</param>
        private void Move(double distance)
        {
            // A positive distance moves along the player's facing angle and a negative one moves
            // against it; the movement itself is done by RayCastMap.MoveObject.
            Map.MoveObject(Map.Player, distance);
        }

        #endregion

        #region Private Functions

        /// <summary>
        /// Initializes the trig and other lookup tables.
        /// </summary>
        private void InitLookups()
        {
            // Fills the tables that Update indexes; it depends on Map, so it runs from the Map
            // setter.
            _columnAngleLookup = new double[_renderWidth];
            _cosColumnAngleLookup = new double[_renderWidth];

            double increment = _viewVolume / _renderWidth;
            double cur_angle = -_halfViewVolume;

            // generate angle and cos angle lookups
            for (int i = 0; i < _renderWidth; i++)
            {
                // Stores the negated running angle: column 0 gets +π/6 and the last column about
                // −π/6 + π/960, so column 0 looks along Player.Angle − π/6.
                _columnAngleLookup[i] = -cur_angle;
                cur_angle += increment;

                _cosColumnAngleLookup[i] = Math.Cos(_columnAngleLookup[i]);
            }

            _ratioLookup = new double[_renderHeight];

            for (int i = 0; i < _renderHeight; ++i)
            {
                _ratioLookup[i] = (double)_renderHeight / (double)(i - _halfRenderHeight);
            }

            _viewerDistanceRatioLookup = new double[Map.MaxViewDistance];
            _lightingLookup = new double[Map.MaxViewDistance];

            for (int i = 0; i < _viewerDistanceRatioLookup.Length; ++i)
            {
                // Perspective scale viewerDistance / distance; the small constant keeps entry 0
                // finite. For example, entry 240 ≈ 1.0 and entry 120 ≈ 2.0.
                _viewerDistanceRatioLookup[i] = (double)_viewerDistance / (i + 0.0001);
                // Full brightness up to distance 150, then 150 / i, so entry 300 gives 0.5; at i =
                // 0 the division yields infinity, and Min turns that into 1.0.
                _lightingLookup[i] = Math.Min((100.0 / i) * 1.5, 1.0);
            }
        }

        /// <summary>
        /// Scales the red, green and blue bytes of a packed ARGB pixel by the light level for a
        /// distance and keeps alpha. distance must be a valid index below MaxViewDistance. Example:
        /// 0xFF804020 at level 0.5 becomes 0xFF402010.
        /// </summary>
        private int AdjustIntensity(int pixel, int distance)
        {
            double shadeValue = _lightingLookup[distance];

            byte a = (byte)(pixel >> 24);
            byte r = (byte)(pixel >> 16);
            byte g = (byte)(pixel >> 8);
            byte b = (byte)(pixel);

            r = (byte)(r * shadeValue);
            g = (byte)(g * shadeValue);
            b = (byte)(b * shadeValue);

            return ((a << 24) | (r << 16) | (g << 8) | b);
        }

        private double DistanceSquared(double x1, double y1, double x2, double y2)
        {
            double dx = x2 - x1;
            double dy = y2 - y1;
            return dx * dx + dy * dy;
        }

        #endregion

        #region Public Virtual Methods

        /// <summary>
        /// Updates the view of the <see cref="RayCastMap"/>.
        /// </summary>
        public virtual void Update(double elapsedTime)
        {
            // Nothing is drawn until a map is set and the Loaded handler has created the buffers.
            if (Map == null || _renderBuffer == null)
            {
                return;
            }

            // prepare map for update
            Map.PrepareForUpdate();

            // Objects are updated before drawing, so the frame shows their new positions, angles
            // and animation states.
            foreach (var ob in Map.Objects)
            {
                ob.Update(elapsedTime);
            }

            #region Declare variables

            // draw background image
            if (Map.BackgroundTexture != null)
            {
                // Background pixels per radian of view angle. For a 1024-wide image this is about
                // 162.8, so an angle of π starts the copy at column 511.
                double pixelAngle = (Map.BackgroundTexture.Width - 1) / PI2;
                int xOffset = (int)(PlayerViewAngle * pixelAngle);
                int yend = Math.Min(Map.BackgroundTexture.Height, _renderHeight);

                // The panorama wraps around. With width 1024 and offset 895, 129 columns are
                // copied from 895 to the end, and the remaining 191 are copied from column 0
                // onward into the rest of the row.
                if (xOffset + _renderWidth <= Map.BackgroundTexture.Width)
                {
                    // entire background fits
                    Map.BackgroundTexture.GetTexture(_renderBuffer, 0, 0, xOffset, 0, _renderWidth, yend);
                }
                else
                {
                    // part of the background fits
                    int remaining = Map.BackgroundTexture.Width - xOffset;
                    int start = _renderWidth - remaining;
                    Map.BackgroundTexture.GetTexture(_renderBuffer, 0, 0, xOffset, 0, remaining, yend);
                    Map.BackgroundTexture.GetTexture(_renderBuffer, remaining, 0, 0, 0, start, yend);
                }
            }
            else
            {
                // clear back buffer
                Array.Clear(_renderBuffer.Pixels, 0, _renderBuffer.Pixels.Length);
            }

            // Every depth is reset to the farthest value so that anything drawn this frame passes
            // the depth tests below.
            for (int i = 0; i < _zbuffer.Length; ++i)
            {
                _zbuffer[i] = int.MaxValue;
            }

            // samples
            int sample1 = 0, currentheight = 0;
            // Lowest screen row still free in the current column; each wall drawn raises it so
            // farther geometry only fills above nearer geometry.
            int maxy = 0;

            // initial player position
            int playerx = (int)Player.Position.X;
            int playery = (int)Player.Position.Y;
            // Cells are 64 units square, so a shift by 6 turns a world coordinate into a cell
            // index, e.g. x = 200 lies in cell 3.
            int pcellx = playerx >> 6;
            int pcelly = playery >> 6;

            // pre-compute these trig functions
            double cosAngle = Math.Cos(Player.Angle);
            double sinAngle = Math.Sin(Player.Angle);

            // floor and ceiling
            int pfloorheight, cfloorheight;
            // Walls come from differences in floor height between cells; each ray starts at the
            // height of the player's own cell.
            pfloorheight = cfloorheight = Player.Cell.FloorHeight;
            int playerheight = Player.EyeLevel + pfloorheight;
            // Eye height is the cell floor plus EyeLevel, capped at _maxHeight.
            if (playerheight > _maxHeight)
            {
                playerheight = _maxHeight;
            }

            // Gap between the eye and the ceiling, which the ceiling projection divides by the
            // row's distance from the horizon.
            double relFloorHeight = _maxHeight - playerheight;

            // cell of the wall hit by the current ray
            RayCastCell wallCell = null;

            #endregion

            #region Main raycast loop

            // loop each vertical ray
            for (int ray = 0; ray < _renderWidth; ray++)
            {
                // World angle of this column's ray, together with its direction cosine and sine,
                // which are used for stepping the ray and for the floor and ceiling points.
                double ray_angle = _columnAngleLookup[ray];
                double cos_angle = _cosColumnAngleLookup[ray];
                double viewerAngle = Player.Angle - ray_angle;
                double sinViewerAngle = Math.Sin(viewerAngle);
                double cosViewerAngle = Math.Cos(viewerAngle);

                // Turns a per-row factor into a distance along the ray: dividing by the column
                // cosine lengthens the perpendicular distance for off-centre columns.
                double ratio = _viewerDistance / cos_angle;
                
                int ccellx = pcellx;
                int ccelly = pcelly;

                // Every ray starts again at the player's floor height.
                pfloorheight = cfloorheight;

                // A far point at MaxViewDistance along the ray gives the integer direction from
                // which the slope is taken.
                int px = (int)(Map.MaxViewDistance * cosViewerAngle);
                int py = (int)(Map.MaxViewDistance * sinViewerAngle);
                px += playerx;
                py += playery;

                double cx = Player.Position.X;
                double cy = Player.Position.Y;

                int dx = px - playerx;
                int dy = py - playery;

                // avoid division by zero
                if (dx == 0) dx = 1;

                // Step to the next cell border: for cx = 100, (100 & 0xFFC0) = 64, so moving in
                // the positive direction targets 128 and moving in the negative direction targets
                // 63, just inside the neighbouring cell.
                int sx = dx > 0 ? 64 : -1;
                int sy = dy > 0 ? 64 : -1;

                // get the slope of the ray
                double slope = (double)dy / (double)dx;

                // avoid division by zero
                if (slope == 0) slope = 0.0001;

                // The do-while below repeats this cast past each wall only when MultiHeightWalls
                // is set; otherwise only the first wall per column is drawn.
                maxy = _renderHeight - 1;

                // with multi-height walls, keep casting past each wall that was hit
                do
                {
                    // Walks border crossings until a cell with a different floor height is hit or
                    // the ray leaves the map, in which case wallCell stays null.
                    while (Map.IsCellInMap(ccelly, ccellx))
                    {
                        // Each cell the ray passes through is reported to the map as visible.
                        Map.SetCellVisible(ccelly, ccellx);

                        // Candidate crossings at the next vertical grid line (vx) and the next
                        // horizontal grid line (vy), each found from the current point cx, cy.
                        double vx = ((int)cx & 0xFFC0) + sx;
                        double vy = ((int)cy & 0xFFC0) + sy;

                        // find new horizontal intersection
                        double hx = vx;
                        // Along the line, y at x = vx is the current y plus slope × the x step,
                        // clamped to the map's extent in world units.
                        double hy = MathUtil.Clamp(cy + slope * (vx - cx), 0, Map.Rows * 64);

                        // find new vertical intersection
                        double vertical_y = vy;
                        // The x at y = vy, found through the inverse slope and clamped to the map
                        // width.
                        double vertical_x = MathUtil.Clamp(cx + (vertical_y - cy) / slope, 0, Map.Columns * 64);

                        // find closest intersection
                        double xd = hx - cx;
                        double yd = hy - cy;
                        // Squared lengths are compared, because only the nearer crossing matters
                        // and no square root is needed.
                        double horizontal_dist = Math.Abs(xd * xd + yd * yd);
                        xd = vertical_x - cx;
                        yd = vertical_y - cy;
                        double vertical_dist = Math.Abs(xd * xd + yd * yd);

                        wallCell = null;

                        // hit a horizontal wall first
                        if (horizontal_dist < vertical_dist)
                        {
                            // The ray moves to the nearer crossing, and the cell beyond it becomes
                            // the current cell.
                            ccellx = ((int)hx >> 6);
                            ccelly = ((int)hy >> 6);

                            cx = hx;
                            cy = hy;

                            // A cell at the same floor height is open space and the ray keeps
                            // walking; an off-map cell also continues, and the loop condition then
                            // ends the walk.
                            if (!Map.IsCellInMap(ccelly, ccellx) || Map.GetCell(ccelly, ccellx).FloorHeight == pfloorheight)
                            {
                                continue;
                            }

                            wallCell = Map.GetCell(ccelly, ccellx);

                            // The texture column is the hit point's offset inside the 64-unit cell
                            // along the wall face, e.g. cy = 200 gives 8.
                            sample1 = (int)cy & 63;

                            break;
                        }
                        else
                        {
                            ccellx = ((int)vertical_x >> 6);
                            ccelly = ((int)vertical_y >> 6);

                            cx = vertical_x;
                            cy = vertical_y;

                            // Same wall test for the other crossing, where the texture column
                            // comes from x instead.
                            if (Map.IsCellInMap(ccelly, ccellx) && Map.GetCell(ccelly, ccellx).FloorHeight != pfloorheight)
                            {
                                wallCell = Map.GetCell(ccelly, ccellx);
                                sample1 = (int)cx & 63;
                                break;
                            }
                        }
                    }

                    // Straight-line distance from the player to where the ray stopped, either at a
                    // wall or at the map edge.
                    double distx = cx - Player.Position.X;
                    double disty = cy - Player.Position.Y;

                    int dist = (int)Math.Sqrt(distx * distx + disty * disty);
                    // Multiplying by the column cosine gives the perpendicular distance, so a flat
                    // wall does not bow outward at the screen edges.
                    int fixeddist = (int)(dist * cos_angle);

                    // Kept within [1, MaxViewDistance − 1] so it can index the lookup tables.
                    if (fixeddist == 0) fixeddist = 1;
                    if (fixeddist >= Map.MaxViewDistance) fixeddist = Map.MaxViewDistance - 1;

                    double ratio2 = _viewerDistanceRatioLookup[fixeddist];
                    // Screen offset below the horizon of the current floor level: eye 32 above
                    // that floor at corrected distance 240 gives about 32 rows.
                    dist = (int)(ratio2 * (playerheight - pfloorheight));
                    
                    // Screen row of the wall base, i.e. where the floor in front of it ends; in
                    // the example above this is row 152.
                    int height = _halfRenderHeight + dist;
                    int startpoint = 0;

                    // get column from texture
                    if (wallCell != null)
                    {
                        #region Closest Wall
                        
                        currentheight = wallCell.FloorHeight;
                        // Rise from the current floor to the hit cell's floor, plus one; zero or
                        // less means a step down, so no face is visible.
                        int newHeight = currentheight - pfloorheight + 1;

                        // get meat of texture
                        if (newHeight <= 0)
                        {
                            // With no visible face, the floor simply ends at the base row.
                            startpoint = height;
                        }
                        else
                        {
                            // On-screen wall height: a rise of 17 at corrected distance 120 gives
                            // 240 × 17 / 120 = 34 rows.
                            int scaledheight = _viewerDistance * newHeight / fixeddist;

                            if (scaledheight == 0)
                            {
                                scaledheight = 1;
                            }

                            startpoint = height - scaledheight;

                            // line with the top of a wall
                            int sample = sample1;
                            int iheight = scaledheight;
                            int theight = newHeight;
                            // Texels per screen row, used to skip texture rows when the slice is
                            // clipped.
                            double ratio3 = (double)newHeight / scaledheight;

                            // Clips the top: the skipped rows advance the sample by whole 64-texel
                            // rows and shrink both the pixel span and the texel span.
                            if (startpoint < 0)
                            {
                                int diff = -startpoint;

                                iheight -= diff;
                                sample += (int)(diff * ratio3) << 6;
                                theight -= (int)(diff * ratio3);

                                startpoint = 0;
                            }

                            // Clips the bottom at maxy, so the slice never overwrites nearer
                            // geometry already drawn lower in the column.
                            if (height > maxy)
                            {
                                int diff = height - maxy;

                                iheight -= diff;
                                theight -= (int)(diff * ratio3);
                                height = maxy;
                            }

                            if (fixeddist < Map.MaxViewDistance)
                            {
                                int scale = theight;
                                Texture texture = wallCell.WallTexture;

                                if (texture != null)
                                {
                                    int[] pixels = texture.Pixels;
                                    int pwidth = texture.Width;

                                    // Reduces an out-of-range start sample back into the pixel
                                    // array.
                                    if (sample > pixels.Length)
                                    {
                                        sample %= pixels.Length;
                                    }

                                    int wimgsample = sample;
                                    // Buffer index of the slice's top pixel in this column; each
                                    // output row adds _renderWidth.
                                    int wview = startpoint * _renderWidth + ray;

                                    for (int i = 0; i <= theight; ++i)
                                    {
                                        if (wimgsample >= pixels.Length)
                                        {
                                            // A texel index that runs past the end of the array
                                            // restarts at this ray's top texel column.
                                            wimgsample = sample1;
                                        }

                                        // adjust intensity based on distance
                                        int c = AdjustIntensity(pixels[wimgsample], fixeddist);

                                        // Integer error stepping: each texel adds iheight to scale
                                        // and emits one pixel for each theight subtracted, so a
                                        // texel covers about iheight / theight rows, e.g. 34 / 17
                                        // ≈ 2. Wall pixels are written without a depth test.
                                        while (scale > theight)
                                        {
                                            _zbuffer[wview] = fixeddist;
                                            _renderBuffer.Pixels[wview] = c;

                                            scale -= theight;

                                            wview += _renderWidth;
                                        }

                                        scale += iheight;
                                        wimgsample += pwidth;
                                    }
                                }
                            }
                        }
                        #endregion
                    }

                    #region Floor

                    // draw floor column
                    if (height > _halfRenderHeight && (RayCastOptions & RayCastOptions.TexturedFloor) == RayCastOptions.TexturedFloor)
                    {
                        // The floor is drawn only when its far edge lies below the horizon, from
                        // that edge down to the top of nearer geometry (maxy).
                        double distanceY = playerheight - pfloorheight;
                        Texture ftexture = null;

                        int lastfloorx = -1;
                        int lastfloory = -1;

                        int floor_view = height * _renderWidth + ray;
                        for (int i = height; i < maxy; i++)
                        {
                            // Row distance: eye 32 above this floor at row 152 gives 32 / 32 = 1,
                            // times ratio (240 at the centre column), so 240 units along the ray.
                            double newratio = distanceY / (i - _halfRenderHeight);
                            fixeddist = (int)(newratio * ratio);

                            if (fixeddist < Map.MaxViewDistance)
                            {
                                // World point on the floor under this screen row, found by walking
                                // fixeddist along the ray from the player.
                                int px1 = (int)(fixeddist * cosViewerAngle) + playerx;
                                int py1 = (int)(fixeddist * sinViewerAngle) + playery;

                                int floorx = px1 >> 6;
                                int floory = py1 >> 6;

                                // if viewing a new floor (not always a new texture)
                                if (Map.IsCellInMap(floory, floorx))
                                {
                                    // The floor texture is looked up again only when the point
                                    // enters a different cell.
                                    if (floorx != lastfloorx || floory != lastfloory)
                                    {
                                        ftexture = Map.GetCell(floory, floorx).FloorTexture;

                                        lastfloorx = floorx;
                                        lastfloory = floory;
                                    }

                                    if (ftexture != null)
                                    {
                                        // Texel in a 64×64 texture taken from the point's offset
                                        // inside its cell, with y selecting the row.
                                        int ftexturecoord = ((py1 & 63) << 6) + (px1 & 63);
                                        int color = AdjustIntensity(ftexture.Pixels[ftexturecoord], fixeddist);

                                        _renderBuffer.Pixels[floor_view] = color;
                                        _zbuffer[floor_view] = fixeddist;
                                    }
                                }
                            }

                            floor_view += _renderWidth;
                        }
                    }

                    // Farther casts in this column continue from the top of the wall just hit.
                    pfloorheight = currentheight;

                    // store first point of closest wall for floor draw
                    if (startpoint < maxy)
                    {
                        // Space below the wall's top is now taken, so anything farther may only
                        // draw above it.
                        maxy = startpoint;
                    }

                    // keep screen within boundary
                    if (maxy > _renderHeight)
                    {
                        // Keeps maxy within the render height.
                        maxy = _renderHeight;
                    }
                    #endregion

                    #region Ceiling

                    // draw ceiling
                    int ceilingstart = maxy;

                    // The ceiling is projected from relFloorHeight, the eye-to-ceiling gap, and is
                    // drawn upward from maxy or from just above the horizon.
                    if ((RayCastOptions & RayCastOptions.TexturedCeiling) == RayCastOptions.TexturedCeiling)
                    {
                        Texture ctexture = null;

                        int lastceilx = -1;
                        int lastceily = -1;

                        // A start at or below the horizon, or at row 0, is moved to row 119, just
                        // above the horizon.
                        if (ceilingstart >= _halfRenderHeight || ceilingstart == 0)
                        {
                            ceilingstart = _halfRenderHeight - 1;
                        }

                        int ceiling_view = ceilingstart * _renderWidth + ray;
                        for (int i = ceilingstart; i >= 0; i--)
                        {
                            // Mirror of the floor formula: a gap of 16 at row 104 gives 16 / 16 ×
                            // ratio, so 240 at the centre column.
                            double newratio = relFloorHeight / (_halfRenderHeight - i);
                            fixeddist = (int)(newratio * ratio);

                            if (fixeddist < Map.MaxViewDistance)
                            {
                                int px1 = (int)(fixeddist * cosViewerAngle) + playerx;
                                int py1 = (int)(fixeddist * sinViewerAngle) + playery;

                                int ceilingx = px1 >> 6;
                                int ceilingy = py1 >> 6;

                                // if viewing a new ceiling (not always a new texture)
                                if (Map.IsCellInMap(ceilingy, ceilingx))
                                {
                                    if (ceilingx != lastceilx || ceilingy != lastceily)
                                    {
                                        ctexture = Map.GetCell(ceilingy, ceilingx).CeilingTexture;

                                        lastceilx = ceilingx;
                                        lastceily = ceilingy;
                                    }

                                    if (ctexture != null)
                                    {
                                        int ctexturecoord = ((py1 & 63) << 6) + (px1 & 63);

                                        // only draw ceiling where nothing closer has been drawn
                                        if (_zbuffer[ceiling_view] > fixeddist)
                                        {
                                            // The ceiling is drawn only where nothing nearer has
                                            // already been drawn, because repeated passes can
                                            // revisit the same rows.
                                            int color = AdjustIntensity(ctexture.Pixels[ctexturecoord], fixeddist);
                                            _renderBuffer.Pixels[ceiling_view] = color;
                                            _zbuffer[ceiling_view] = fixeddist;
                                        }
                                    }
                                }
                            }

                            // Moves one row up in the buffer.
                            ceiling_view -= _renderWidth;
                        }
                    }

                    #endregion
                }
                while (wallCell != null && (RayCastOptions & RayCastOptions.MultiHeightWalls) == RayCastOptions.MultiHeightWalls);
            }

            #endregion

            #region Draw sprites

            // Sprites are drawn after all walls, floors and ceilings so the depth buffer can hide
            // them behind nearer geometry.
            foreach (RayCastObject ob in Map.Objects)
            {
                // the player is one of the map's objects, but is not drawn in its own view; an
                // object with no animation chosen has no views and nothing to draw
                if (ob == Player || ob.Texture == null)
                {
                    continue;
                }

                int xpos = (int)ob.Position.X;
                int ypos = (int)ob.Position.Y;
                RayCastCell cell = ob.Cell;

                // get distance from player
                double dx = ob.Position.X - PlayerPosition.X;
                double dy = ob.Position.Y - PlayerPosition.Y;

                // Straight-line distance to the object; anything beyond MaxViewDistance is
                // skipped.
                double distance = Math.Sqrt(dx * dx + dy * dy);

                // too far away
                if (distance > Map.MaxViewDistance)
                {
                    continue;
                }

                // get angle of sprite
                double angle = Math.Atan2(dy, dx);

                // get delta angle (normalized)
                if (angle < 0)
                {
                    // Atan2 returns values in (−π, π]; adding 2π puts the direction in [0, 2π).
                    angle += PI2;
                }

                double deltaangle = Player.Angle - angle;

                // wrap the delta angle into [-PI, PI]
                if (Math.Abs(deltaangle) > PI)
                {
                    // Wraps the angle difference: a difference of 5.0 becomes (5.0 − 2π) × 1 ≈
                    // −1.28.
                    deltaangle = (Math.Abs(deltaangle) - PI2) * Math.Sign(deltaangle);
                }

                // too far off view volume?
                if (Math.Abs(deltaangle) > _viewVolume)
                {
                    // Objects up to the full view volume off centre still pass, so a wide sprite
                    // whose centre is off screen can still draw its visible columns; columns
                    // outside the buffer are skipped below.
                    continue;
                }

                // Screen column of the object's centre: 160 − (320 / (π/3)) × delta, so a delta of
                // π/6 gives column 0 and a delta of 0 gives 160.
                int column = (int)(_halfRenderWidth - ((_renderWidth / _viewVolume) * deltaangle));
                int imgview = 0;  // start of first image

                // calculate relative position between ground and our player
                pfloorheight = cell.FloorHeight + ob.EyeLevel;

                // Calculate the billboard distance.  I decided to calculate it once and use it for the entire
                // billboard distance to keep the normal texel distance warping effect.  If billboards sized
                // vertically and horizontally by their distance, the effect of distant textures warping like normal
                // wouldn't occur, and the player would see through super-thin billboards.
                int iplayerdist = (int)Math.Abs(distance * _cosColumnAngleLookup[MathUtil.Clamp(column, 0, _renderWidth - 1)]);

                if (iplayerdist == 0)
                {
                    iplayerdist = 1;
                }

                // Distance is corrected with the cosine of the clamped column and kept at least 1,
                // which keeps the table indexes below in range.
                if (iplayerdist < Map.MaxViewDistance)
                {
                    // convert from radians to image angles
                    double df1 = angle / ob.AngleFactor;
                    // Chooses which pre-drawn view to show from the gap between the
                    // player-to-object direction and the object's own angle, offset by half the
                    // view count; with 8 views and no gap this gives view 4.
                    double df2 = ob.Angle / ob.AngleFactor;

                    // need to normalize these such that they're [0, PI2]
                    int dsprnum = (int)Math.Round(df1 - df2 + (ob.ViewCount >> 1));

                    // wrap the view number into [0, ViewCount)
                    for (; dsprnum >= ob.ViewCount; dsprnum -= ob.ViewCount) ;
                    while (dsprnum < 0) dsprnum += ob.ViewCount;

                    // set sprite to this image number
                    ob.AnimationView = dsprnum;

                    // The texture is read after AnimationView is set, and the null check guards
                    // the drawing.
                    Texture objTexture = ob.Texture;

                    if (objTexture != null)
                    {
                        // calculate perceived height and width of object
                        int scaleheight = (_viewerDistance * objTexture.Height / iplayerdist);
                        // On-screen size: a 64×64 texture at distance 240 spans 64 pixels, and at
                        // 120 it spans 128; sprpixratio is texels per screen column (1.0 and 0.5
                        // in those cases).
                        int ivsprsize = (_viewerDistance * objTexture.Width / iplayerdist);
                        double sprpixratio = (double)objTexture.Width / (double)ivsprsize;

                        double ratio2 = _viewerDistanceRatioLookup[iplayerdist];
                        // Vertical offset of the object's base from the horizon, from the eye
                        // height minus the object's floor plus EyeLevel.
                        int iheight = (int)(ratio2 * (playerheight - pfloorheight));

                        // Row of the sprite's bottom; yb is its top, scaleheight rows higher.
                        int cy = _halfRenderHeight + iheight;   // center sprite midpoint paramater
                        int yb = cy - scaleheight;   // lets find top y
                        int ycount = 0;

                        int newheight = scaleheight;
                        int textureheight = objTexture.Height;
                        double ratio = (double)textureheight / scaleheight;

                        // Clips the top: imgview skips the hidden texel rows, and both the pixel
                        // span and the texel span shrink.
                        if (yb < 0)
                        {
                            newheight -= -yb;
                            imgview += (int)(-yb * ratio) * objTexture.Width;  // adjusent our view
                            textureheight -= (int)(-yb * ratio);
                            yb = 0;
                        }

                        // Clips the bottom at the render height.
                        if (cy > _renderHeight)
                        {
                            newheight -= cy - _renderHeight;
                            textureheight -= (int)((cy - _renderHeight) * ratio);
                            cy = _renderHeight;
                        }

                        double scrollcounter = 0, oldscrollcounter = 0;

                        // ycount is the texel index of the top of the current texture column; it
                        // starts at imgview, which already accounts for the top clipping.
                        ycount = imgview;

                        // calculate row, and begin scanning for non-transparent pixels
                        int ystart = column;  // starting row
                        // First screen column, half the sprite width left of centre (named ystart,
                        // though it is a column).
                        ystart -= ivsprsize >> 1;

                        int xstart = ystart;

                        for (int i = ystart; i < ystart + ivsprsize; ++i)
                        {
                            // Buffer index of the sprite's top pixel in this column.
                            int ray_offset = yb * _renderWidth + i;
                            int scale = newheight;

                            // Columns outside the buffer are not drawn, but the texture counter
                            // below still advances so the visible part stays aligned.
                            if (xstart >= 0 && xstart < _renderWidth)
                            {
                                int imgsample = ycount;

                                for (int j = 0; j < textureheight; j++)
                                {
                                    // change of step for resizing the sprites
                                    while (scale > textureheight)
                                    {
                                        // Same error stepping as the walls, which spreads
                                        // textureheight texels over newheight rows.
                                        int c = AdjustIntensity(objTexture.Pixels[imgsample], iplayerdist);

                                        // A zero alpha byte marks a transparent texel; other
                                        // texels are drawn only in front of what is already at
                                        // that pixel.
                                        if (c >> 24 != 0 && _zbuffer[ray_offset] > iplayerdist)
                                        {
                                            _renderBuffer.Pixels[ray_offset] = c;
                                            _zbuffer[ray_offset] = iplayerdist;
                                        }

                                        scale -= textureheight;
                                        ray_offset += _renderWidth;
                                    }

                                    scale += newheight;
                                    imgsample += objTexture.Width;
                                }
                            }

                            // Accumulates texels per column and moves to the next texture column
                            // only when the integer part changes.
                            scrollcounter += sprpixratio;

                            if ((int)scrollcounter != (int)oldscrollcounter)
                            {
                                ycount = imgview + (int)scrollcounter;
                                oldscrollcounter = scrollcounter;
                            }

                            xstart++;
                        }
                    }
                }
            }

            #endregion

            // Called once, after every drawing pass has written to the buffer for this frame.
            _renderBuffer.Invalidate();
        }

        private void ClearRenderBuffer()
        {

        }

        #endregion
    }
}
