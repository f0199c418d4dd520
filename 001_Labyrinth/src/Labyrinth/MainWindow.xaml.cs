/*
 * Draws a random walk of 10-pixel coloured squares across the canvas, starting at the left edge on
 * a random row and ending once it steps past the right edge. Generate runs when the window is
 * created and on each click, and the status flag stops a click from starting a second walk while
 * one is still drawing between its awaits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Labyrinth
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();

            Generate();
        }

        bool status = true;
        private async void Generate()
        {
            status = false;
            // Keeps the first canvas child and removes every square left by the previous walk.
            Canv.Children.RemoveRange(1, Canv.Children.Count - 1);

            Random r = new();
            int size = 10;
            
            int R = (byte)r.Next(0, 255), G = (byte)r.Next(0, 255), B = (byte)r.Next(0, 255); 
            int[] range = { -1, 1 };
            
            // Dividing by 10 before rounding snaps the start row to a multiple of 10, so a draw of
            // 237 gives y = 230.
            int x = 0, y = ((int)Math.Round((double)(r.Next(0,(int)Canv.Height - size)/10)))*10, i = 0;
            while (x < Canv.Width)
            {
                Rectangle rectangle = new()
                {
                    Width = size,
                    Height = size,
                    Fill = new SolidColorBrush(Color.FromRgb((byte)R, (byte)G, (byte)B))
                };

                // Each channel drifts by -1 or +1 per square, giving a gradual colour change; a
                // channel at 1 or below only climbs.
                R += R > 1 ? range[r.Next(0, 2)] : 1;
                G += G > 1 ? range[r.Next(0, 2)] : 1;
                B += B > 1 ? range[r.Next(0, 2)] : 1;

                // Pausing on every third square lets the window render the walk as it grows.
                if (i % 3 == 0) await Task.Delay(1);
                Canv.Children.Add(rectangle);
                Canvas.SetLeft(rectangle, x);
                Canvas.SetTop(rectangle, y);

                List<(int, int)> list = new(){ (x - size, y), (x, y - size), (x + size, y), (x, y + size) };
                while (true)
                {
					(int, int) xy = list[r.Next(0, list.Count)];
					if (xy.Item1 >=0 && xy.Item1 <= Canv.Width && xy.Item2 >= 0 && xy.Item2 <= Canv.Height && (x != xy.Item1 || y != xy.Item2)) 
                    {
                        x = xy.Item1; 
                        y = xy.Item2;    
                        break;                                              
                    }
                    // Dropping a rejected neighbour means the next random pick chooses only among
                    // the remaining ones.
                    list.Remove(xy);
				}

                i++;
            }
            status = true;
        }

        private void Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (status) Generate();

        }
    }    
}
