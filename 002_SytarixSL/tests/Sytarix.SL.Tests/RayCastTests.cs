/*
 * Checks the ray-cast map and its two views on small maps built in code. Walled makes closed rooms
 * with white 48-high border walls, green floors and blue ceilings. Viewer loads a viewer with the
 * player facing east at y = 160, the middle of row 2. Render draws one frame and returns its 320
 * by 240 row-major pixels, where 0 means nothing was drawn. The movement tests call MoveObject
 * directly; the rest read colours at chosen pixels.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Sytarix.SL.GameCore;
using Sytarix.SL.GameCore.RayCaster;
using Xunit;

namespace Sytarix.SL.Tests
{
    public class RayCastTests
    {
        /// <summary>
        /// Index of pixel (160, 120), the screen centre: 160 + 120 * 320 = 38560.
        /// </summary>
        private const int Centre = 160 + 120 * 320;

        /// <summary>
        /// A map closed by 48-high white walls, with green floors and blue ceilings everywhere.
        /// </summary>
        private static RayCastMap Walled(int rows, int columns)
        {
            RayCastMap map = new RayCastMap(rows, columns);
            map.Textures["wall"] = Host.Solid(64, 64, Host.White);
            map.Textures["floor"] = Host.Solid(64, 64, unchecked((int)0xFF00FF00));
            map.Textures["ceiling"] = Host.Solid(64, 64, unchecked((int)0xFF0000FF));
            for (int row = 0; row < rows; row++)
            {
                for (int column = 0; column < columns; column++)
                {
                    map.SetCellFloor(row, column, "floor");
                    map.SetCellCeiling(row, column, "ceiling");
                    if (row == 0 || column == 0 || row == rows - 1 || column == columns - 1)
                        Wall(map, row, column);
                }
            }

            return map;
        }

        private static void Wall(RayCastMap map, int row, int column)
        {
            map.SetCellWall(row, column, "wall");
            map.SetFloorHeight(row, column, 48);
        }

        private static RayCastViewer Viewer(RayCastMap map, double x, RayCastOptions options = RayCastOptions.None)
        {
            RayCastViewer viewer = new RayCastViewer { RayCastOptions = options };
            viewer.Map = map;
            viewer.RaiseLoaded();
            viewer.PlayerPosition = new Point(x, 160);
            viewer.PlayerViewAngle = 0;
            return viewer;
        }

        private static int[] Render(RayCastViewer viewer)
        {
            // Update(0) redraws without advancing time; the pixels come from the Image at the
            // viewer's template root.
            viewer.Update(0);
            return Host.ImagePixels(Host.TemplateRoot(viewer));
        }

        [Fact]
        public void MoveObjectSlidesAlongAWallAndStopsAtAHigherFloor()
        {
            RayCastMap map = Walled(5, 5);
            RayCastObject o = map.Player;

            // heading north-east, 16 units below the top wall: only x moves
            o.Position = new Point(96, 80);
            o.Angle = -Math.PI / 4;
            // A move of 10 at -45 degrees would take y from 80 to about 72.9, within 15 of the
            // wall ending at y = 64. That axis is refused whole, so y stays at 80 and x alone
            // gains 7.07.
            map.MoveObject(o, 10);
            Assert.Equal(80, o.Position.Y);
            Assert.Equal(96 + 10 * Math.Cos(Math.PI / 4), o.Position.X, 6);

            // a floor 10 higher to the east stops it 15 units short, unless it stands 10 up
            map.SetFloorHeight(1, 2, 10);
            o.Position = new Point(96, 96);
            o.Angle = 0;
            // A refused step is not cut short: at 2 a step from 96, x reaches 112, and the step to
            // 114 would pass 113, 15 short of the raised cell at x = 128.
            for (int i = 0; i < 20; i++)
                map.MoveObject(o, 2);
            Assert.InRange(o.Position.X, 111, 113);
            o.Height = 10;
            for (int i = 0; i < 20; i++)
                map.MoveObject(o, 2);
            Assert.True(o.Position.X > 128);

            // both sides are open, but the corner cell it would end in is a wall
            Wall(map, 2, 2);
            map.SetFloorHeight(1, 2, 0);
            o.Height = 0;
            o.Position = new Point(120, 120);
            o.Angle = Math.PI / 4;
            // The diagonal would end near (134, 134), inside the walled cell (2, 2), so the object
            // does not move at all.
            map.MoveObject(o, 20);
            Assert.Equal(new Point(120, 120), o.Position);

            // the map's edge blocks like a wall, 15 units short
            o.Position = new Point(32, 96);
            o.Angle = Math.PI;
            // From x = 32, the first step to 22 is allowed. The step to 12 would come within 15 of
            // the edge at 0, so it is refused and x stays at 22.
            for (int i = 0; i < 3; i++)
                map.MoveObject(o, 10);
            Assert.Equal(22, o.Position.X, 6);
        }

        [Fact]
        public void ObjectsChangeCellAndRaiseTheEvents()
        {
            RayCastMap map = new RayCastMap(3, 3);
            var added = new System.Collections.Generic.List<RayCastObject>();
            var removed = new System.Collections.Generic.List<RayCastObject>();
            map.ObjectAdded += (s, e) => added.Add(e.GameObject);
            map.ObjectRemoved += (s, e) => removed.Add(e.GameObject);

            // With 64-unit cells, (32, 100) is row 1, column 0; setting Position alone moves the
            // object between cells' object lists.
            RayCastObject o = new RayCastObject { Position = new Point(32, 100) };
            map.AddObject(o);
            Assert.Equal(new[] { o }, added);
            Assert.Same(map.GetCell(1, 0), o.Cell);
            Assert.Contains(o, map.GetCell(1, 0).Objects);

            o.Position = new Point(150, 100);
            Assert.Same(map.GetCell(1, 2), o.Cell);
            Assert.DoesNotContain(o, map.GetCell(1, 0).Objects);
            Assert.Contains(o, map.GetCell(1, 2).Objects);

            // removal waits for the next update; RemoveAllObjects is immediate
            map.RemoveObject(o);
            Assert.Contains(o, map.Objects);
            // Raises ObjectRemoved, clears the object's Map and empties the cell lists; it also
            // drops the removal queued just before.
            map.RemoveAllObjects();
            Assert.Contains(o, removed);
            Assert.Null(o.Map);
            Assert.Empty(map.GetCell(1, 2).Objects);

            // the cleared removal is not done again at the next update
            map.AddObject(o);
            // A viewer's update runs the map's update here. The re-added object survives it, and
            // ObjectRemoved has fired only once.
            Viewer(map, 96).Update(0);
            Assert.Single(removed, o);
            Assert.Same(map, o.Map);
        }

        [Fact]
        public void ViewerDrawsTheWallAheadAndNothingAboveOrBelowIt()
        {
            // From (160, 160) facing east the wall ahead is column 4. With no floor or ceiling
            // options, the top and bottom rows stay 0.
            int[] pixels = Render(Viewer(Walled(5, 5), 160));

            Assert.Equal(Host.White, pixels[Centre]);
            Assert.Equal(0, pixels[160]);
            Assert.Equal(0, pixels[160 + 230 * 320]);
        }

        [Fact]
        public void NearerWallsAreLargerAndBrighter()
        {
            int[] near = Render(Viewer(Walled(5, 9), 352));
            int[] far = Render(Viewer(Walled(5, 9), 100));

            // Counts the drawn pixels down the centre column, the wall's height on screen;
            // brightness is compared by the blue byte of the white wall.
            Func<int[], int> rows = p => Enumerable.Range(0, 240).Count(y => p[160 + y * 320] != 0);
            Assert.True(rows(near) > rows(far));
            Assert.True((near[Centre] & 0xFF) > (far[Centre] & 0xFF));
        }

        [Fact]
        public void SpritesBehindWallsAreHiddenByTheZBuffer()
        {
            RayCastMap map = Walled(5, 7);
            // The wall at column 4 stands between the player at x = 96 and the red sprite at x =
            // 352 on row 2; the second object has no animation.
            Wall(map, 2, 4);
            RayCastObject o = new RayCastObject { Position = new Point(352, 160) };
            o.AddAnimation("idle", new TextureAnimationSequence(new TextureFrameSet(Host.Solid(32, 32, Host.Red).Bitmap, 32, 32, 1, 0, 0)));
            o.CurrentAnimation = "idle";
            map.AddObject(o);
            map.AddObject(new RayCastObject { Position = new Point(200, 180) });
            RayCastViewer viewer = Viewer(map, 96);

            Func<int[], bool> red = p => p.Any(c => (c & 0xFFFF) == 0 && (c & 0xFF0000) != 0);
            Assert.False(red(Render(viewer)));
            o.Position = new Point(200, 160);
            Assert.True(red(Render(viewer)));
        }

        [Fact]
        public void SkyWrapsAroundItsRightEdgeAndARaisedCellNeedsNoWallTexture()
        {
            RayCastMap map = Walled(5, 9);
            // Each sky pixel's low bits hold its own column, 0 to 639, so a screen pixel names the
            // sky column drawn there.
            map.BackgroundTexture = new Texture(640, 100);
            for (int i = 0; i < map.BackgroundTexture.Pixels.Length; i++)
                map.BackgroundTexture.Pixels[i] = unchecked((int)0xFF000000) | (i % 640);
            map.SetFloorHeight(2, 6, 24);
            RayCastViewer viewer = Viewer(map, 288, RayCastOptions.MultiHeightWalls | RayCastOptions.TexturedFloor);
            // Sky columns per radian; angle a starts the visible window at column a * pixelAngle.
            double pixelAngle = 639 / (2 * Math.PI);

            // the first frame draws sky columns 0..319; the second starts at 508 and wraps at 640
            Assert.Equal(319, Render(viewer)[319] & 0xFFFF);
            viewer.PlayerViewAngle = 508.5 / pixelAngle;
            int[] pixels = Render(viewer);
            // The window starts at column 508, so screen x 318 shows 508 + 318 - 640 = 186 and x
            // 319 shows 187.
            Assert.Equal(186, pixels[318] & 0xFFFF);
            Assert.Equal(187, pixels[319] & 0xFFFF);

            // a window ending exactly at the right edge is one copy
            viewer.PlayerViewAngle = 320.5 / pixelAngle;
            Assert.Equal(639, Render(viewer)[319] & 0xFFFF);

            // looking east at the raised cell without a wall: the floor before it and on it shows
            viewer.PlayerViewAngle = 0;
            // From x = 288, column 4, the raised cell at column 6 has no wall texture. Green shows
            // at row 230 and somewhere in rows 100 to 139 of the centre column.
            pixels = Render(viewer);
            Assert.Equal(unchecked((int)0xFF00FF00), pixels[160 + 230 * 320]);
            Assert.Contains(unchecked((int)0xFF00FF00), Enumerable.Range(100, 40).Select(y => pixels[160 + y * 320]));
        }

        [Theory]
        [InlineData(RayCastOptions.None, false, false)]
        [InlineData(RayCastOptions.TexturedFloor, true, false)]
        [InlineData(RayCastOptions.TexturedCeiling, false, true)]
        public void FloorAndCeilingAreDrawnOnlyWithTheirOptions(RayCastOptions options, bool floor, bool ceiling)
        {
            int[] pixels = Render(Viewer(Walled(5, 5), 160, options));

            // Row 230 at the centre is floor and row 0 is ceiling; each takes its colour only with
            // its option.
            Assert.Equal(floor, pixels[160 + 230 * 320] == unchecked((int)0xFF00FF00));
            Assert.Equal(ceiling, pixels[160] == unchecked((int)0xFF0000FF));
        }

        [Fact]
        public void TopViewShadesCellsByFloorHeightAndShowsAnIconPerObject()
        {
            RayCastMap map = new RayCastMap(2, 2);
            map.SetFloorHeight(0, 1, 128);
            map.SetFloorHeight(1, 0, 255);
            map.AddObject(new RayCastObject { Position = new Point(96, 96) });
            RayCastTopView view = new RayCastTopView { Width = 40, Height = 40, Map = map };
            view.RaiseLoaded();
            view.Update(0);

            Canvas parts = (Canvas)Host.TemplateRoot(view);
            int[] pixels = Host.ImagePixels(parts.Children[0]);
            // On the 40 by 40 view each cell is 20 pixels. Shade is 255 minus floor height: 0
            // gives white, 128 gives 0x7F grey and 255 gives black. The icon panel holds two
            // images for one added object, so the map's player has one too.
            Assert.Equal(Host.White, pixels[10 * 40 + 10]);
            Assert.Equal(unchecked((int)0xFF7F7F7F), pixels[10 * 40 + 30]);
            Assert.Equal(unchecked((int)0xFF000000), pixels[30 * 40 + 10]);
            Assert.Equal(2, ((Canvas)parts.Children[1]).Children.Count);
        }
    }
}
