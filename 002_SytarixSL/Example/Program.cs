/*
 * Runs the ray-caster for 80 scripted frames with no user and then saves what it drew. Main builds
 * the map from Layout with textures generated pixel by pixel, adds one animated creature, and puts
 * a viewer and a mini-map on a canvas under the application's root visual. Each frame it first
 * raises the key events Script schedules for that frame and then one rendering tick. On that tick
 * GameManager calls the Update handler, which reads the held keys, moves the player and the
 * creature, and only then redraws both controls. After the loop the viewer's bitmap and the
 * mini-map with its icons are written as PNGs.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using StbImageWriteSharp;
using Sytarix.SL.GameCore;
using Sytarix.SL.GameCore.Input;
using Sytarix.SL.GameCore.RayCaster;

namespace Example
{
    /// <summary>
    /// The host's part: an application with a root canvas, a small ray-cast map, a viewer and a
    /// mini-map driven by GameManager frames while keys turn and move the player. At the end the
    /// viewer's and the mini-map's images are written to viewer.png and topview.png.
    /// </summary>
    public static class Program
    {
        // '#' a full wall, ':' a low wall, '.' floor; ceilings cover the columns left of 6, the
        // sky shows over the rest.
        private static readonly string[] Layout =
        {
            "############",
            "#....#.....#",
            "#....#..:..#",
            "#.......:..#",
            "#..........#",
            "#.....::...#",
            "#..........#",
            "#....##....#",
            "#..........#",
            "############",
        };

        // Keys held by the player, frame by frame: { first frame, last frame, key }.
        private static readonly int[,] Script =
        {
            { 0, 24, (int)Key.Up },
            { 25, 40, (int)Key.Right },
            { 41, 56, (int)Key.Left },
            { 57, 60, (int)Key.Up },
        };

        /// <summary>
        /// With a 33 ms sleep after each tick, 80 frames take about 2.6 seconds; the last key goes
        /// up at frame 60, so frames 60 to 79 move only the creature.
        /// </summary>
        private const int Frames = 80;

        public static void Main(string[] args)
        {
            string folder = args.Length > 0 ? args[0] : ".";

            Canvas root = new Canvas();
            Canvas layoutRoot = new Canvas();
            root.Children.Add(layoutRoot);
            new Application { RootVisual = root };

            RayCastMap map = BuildMap();
            RayCastObject creature = AddCreature(map);

            RayCastViewer viewer = new RayCastViewer();
            viewer.RayCastOptions = RayCastOptions.MultiHeightWalls | RayCastOptions.TexturedFloor | RayCastOptions.TexturedCeiling;
            viewer.Map = map;
            // With the 64-unit cells the tests' cell lookups show, (96, 352) is row 5, column 1 of
            // Layout, a floor cell; angle 0 faces east, toward larger x.
            viewer.PlayerPosition = new Point(96, 352);
            viewer.PlayerViewAngle = 0;

            RayCastTopView topView = new RayCastTopView { Width = 240, Height = 200 };
            topView.Map = map;

            layoutRoot.Children.Add(viewer);
            layoutRoot.Children.Add(topView);
            viewer.RaiseLoaded();
            topView.RaiseLoaded();

            KeyboardHandler keys = KeyboardHandler.Instance;
            // Rates scale with elapsed, so the player turns 1.5 radians and moves 96 units per
            // unit of elapsed time however often ticks come. Left and Right held together cancel,
            // and a smaller angle turns north because y grows downward.
            GameManager.Instance.Update += elapsed =>
            {
                if (keys.IsKeyPressed(Key.Left)) viewer.PlayerViewAngle -= 1.5 * elapsed;
                if (keys.IsKeyPressed(Key.Right)) viewer.PlayerViewAngle += 1.5 * elapsed;
                if (keys.IsKeyPressed(Key.Up)) viewer.MoveForward(96 * elapsed);
                if (keys.IsKeyPressed(Key.Down)) viewer.MoveBackward(96 * elapsed);

                // The creature wanders in a small circle.
                creature.Angle += 0.8 * elapsed;
                // Turning 0.8 and moving 10 per unit of elapsed traces a circle of radius 10 / 0.8
                // = 12.5 units where nothing blocks it.
                creature.MoveForward(10 * elapsed);

                viewer.Update(elapsed);
                topView.Update(elapsed);
            };

            for (int frame = 0; frame < Frames; frame++)
            {
                for (int i = 0; i < Script.GetLength(0); i++)
                {
                    // A key goes down before the tick of its first frame and up before the tick of
                    // its last frame, so the first Up is held for the updates of frames 0 to 23.
                    if (frame == Script[i, 0]) root.RaiseKeyDown((Key)Script[i, 2]);
                    if (frame == Script[i, 1]) root.RaiseKeyUp((Key)Script[i, 2]);
                }

                // Each raised rendering tick is one GameManager update; the sleep spaces the ticks
                // out in real time, about 30 a second.
                CompositionTarget.RaiseRendering();
                Thread.Sleep(33);
            }

            Image viewerImage = (Image)VisualTreeHelper.GetChild(viewer, 0);
            WritePng(Path.Combine(folder, "viewer.png"), (WriteableBitmap)viewerImage.Source);
            // The mini-map's own image lacks the object icons, which sit in a separate panel, so
            // RenderTopView composites them first.
            WritePng(Path.Combine(folder, "topview.png"), RenderTopView(topView));

            Console.WriteLine("Player at ({0:0}, {1:0}) facing {2:0.00} rad; wrote viewer.png and topview.png to {3}",
                viewer.PlayerPosition.X, viewer.PlayerPosition.Y, viewer.PlayerViewAngle, Path.GetFullPath(folder));
        }

        private static RayCastMap BuildMap()
        {
            RayCastMap map = new RayCastMap(Layout.Length, Layout[0].Length);
            // Mortar runs every 16 rows and every 32 columns, with alternate 16-row courses
            // shifted 16 pixels: for y = 20, course 1, mortar falls at x = 16 and 48. The brick
            // red varies from 150 to 169.
            map.Textures["brick"] = MakeTexture(64, 64, (x, y) =>
                (y % 16 == 0 || (x + (y / 16 % 2) * 16) % 32 == 0) ? Rgb(200, 200, 190) : Rgb(150 + (x * 7 + y * 3) % 20, 60, 40));
            map.Textures["stone"] = MakeTexture(64, 64, (x, y) =>
                (x % 32 == 0 || y % 32 == 0) ? Rgb(40, 40, 60) : Rgb(90, 110, 160));
            map.Textures["floor"] = MakeTexture(64, 64, (x, y) =>
                ((x / 32 + y / 32) % 2 == 0) ? Rgb(120, 100, 70) : Rgb(80, 70, 50));
            map.Textures["ceiling"] = MakeTexture(64, 64, (x, y) =>
                (x % 16 == 0) ? Rgb(60, 40, 20) : Rgb(170, 130, 80));
            // Ground lies below a horizon at y = 90 + 20 sin(x / 40), between rows 70 and 110;
            // above it the sky's red and green rise with y, up to 219 and 229 on row 239.
            map.BackgroundTexture = MakeTexture(640, 240, (x, y) =>
                (y > 90 + (int)(20 * Math.Sin(x / 40.0))) ? Rgb(60, 90, 70) : Rgb(100 + y / 2, 150 + y / 3, 240));

            for (int row = 0; row < map.Rows; row++)
            {
                for (int column = 0; column < map.Columns; column++)
                {
                    char cell = Layout[row][column];
                    map.SetCellFloor(row, column, "floor");
                    map.SetCellCeiling(row, column, column < 6 ? "ceiling" : null);
                    if (cell == '#')
                    {
                        map.SetCellWall(row, column, "brick");
                        map.SetFloorHeight(row, column, 48);
                    }
                    else if (cell == ':')
                    {
                        map.SetCellWall(row, column, "stone");
                        map.SetFloorHeight(row, column, 20);
                    }
                }
            }

            return map;
        }

        private static RayCastObject AddCreature(RayCastMap map)
        {
            // Four 32 by 32 frames lie side by side in the sheet, as Host.Strip lays out its
            // frames. At FrameRate 8 a frame lasts 0.125 units of elapsed, and AutoReverse plays 0
            // 1 2 3 2 1 0 rather than jumping back to 0.
            Texture sheet = Texture.LoadFromResource(typeof(Program).Assembly, "Example.creature.png");
            TextureFrameSet frames = new TextureFrameSet(sheet.Bitmap, 32, 32, 4, 0, 0) { FrameRate = 8, AutoReverse = true };

            RayCastObject creature = new RayCastObject { Position = new Point(600, 352) };
            creature.AddAnimation("walk", new TextureAnimationSequence(frames));
            creature.CurrentAnimation = "walk";
            map.AddObject(creature);
            return creature;
        }

        private static Texture MakeTexture(int width, int height, Func<int, int, int> color)
        {
            Texture texture = new Texture(width, height);
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    texture.Pixels[y * width + x] = color(x, y);
            return texture;
        }

        private static int Rgb(int r, int g, int b)
        {
            // Alpha is fixed at 255 in the top byte; the constant needs unchecked because
            // 0xFF000000 exceeds int.MaxValue. Channels are not masked, so each must stay within 0
            // to 255 or it spills into its neighbour.
            return unchecked((int)0xFF000000) | (r << 16) | (g << 8) | b;
        }

        /// <summary>
        /// What the host shows of the mini-map: the map image with each object's icon drawn over
        /// it at its canvas position. The player's icon has no texture; it is marked in red.
        /// </summary>
        private static WriteableBitmap RenderTopView(RayCastTopView topView)
        {
            Panel parts = (Panel)VisualTreeHelper.GetChild(topView, 0);
            WriteableBitmap map = (WriteableBitmap)((Image)parts.Children[0]).Source;
            WriteableBitmap shown = new WriteableBitmap(map);

            foreach (Image icon in ((Panel)parts.Children[1]).Children)
            {
                WriteableBitmap source = icon.Source as WriteableBitmap;
                int left = (int)Canvas.GetLeft(icon), top = (int)Canvas.GetTop(icon);
                int width = (int)icon.Width, height = (int)icon.Height;
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        int sx = left + x, sy = top + y;
                        if (sx < 0 || sy < 0 || sx >= shown.PixelWidth || sy >= shown.PixelHeight) continue;
                        // Nearest-pixel scaling: icon pixel (x, y) reads source column x *
                        // sourceWidth / width and row y * sourceHeight / height, so a 32-pixel
                        // frame drawn 8 wide reads column 12 at x = 3.
                        int color = source == null ? Rgb(220, 0, 0)
                            : source.Pixels[(y * source.PixelHeight / height) * source.PixelWidth + x * source.PixelWidth / width];
                        // The arithmetic shift gives 0 only for alpha 0, so fully transparent
                        // pixels are skipped and any other alpha overwrites the map pixel without
                        // blending.
                        if (color >> 24 != 0) shown.Pixels[sy * shown.PixelWidth + sx] = color;
                    }
                }
            }

            return shown;
        }

        private static void WritePng(string path, WriteableBitmap bitmap)
        {
            // Three bytes a pixel in R, G, B order; alpha is dropped, and each byte cast keeps the
            // low eight bits of the shifted value.
            byte[] rgb = new byte[bitmap.Pixels.Length * 3];
            for (int i = 0; i < bitmap.Pixels.Length; i++)
            {
                rgb[i * 3] = (byte)(bitmap.Pixels[i] >> 16);
                rgb[i * 3 + 1] = (byte)(bitmap.Pixels[i] >> 8);
                rgb[i * 3 + 2] = (byte)bitmap.Pixels[i];
            }

            using (Stream stream = File.Create(path))
            {
                new ImageWriter().WritePng(rgb, bitmap.PixelWidth, bitmap.PixelHeight, ColorComponents.RedGreenBlue, stream);
            }
        }
    }
}
