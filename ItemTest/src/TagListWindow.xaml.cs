/*
 * Shows an always-on-top window with a grid of tags and a polar diagram of one reader's antennas,
 * where each antenna gets a cell and a blue count of how many tag entries name it. The constructor
 * fills the grid and tallies the counts. It then draws the rings and spokes, then the black
 * antenna numbers, and adds the counts to the canvas last. The placement math assumes a 560 by 560
 * canvas centred at 280. Antennas 1 to 4 sit in the four quadrants of the inner circle, and 5 to
 * 52 fill six rings of eight sectors.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Collections.ObjectModel;

namespace ItemTest
{
    /// <summary>
    /// Interaction logic for TagListWindow.xaml
    /// </summary>

    

    public partial class TagListWindow : Window
    {
        /// <summary>
        /// These set the diagram size in pixels; DrawAntennaCircle uses its own fixed centre of
        /// 280, which is half of each.
        /// </summary>
        private double CanvasHeight = 560.0;
        private double CanvasWidth = 560.0;
        /// <summary>
        /// This is bound as the grid's ItemsSource in the constructor, so tags added to it
        /// afterwards appear as rows.
        /// </summary>
        private ObservableCollection<TagInfo> tagInfoData = new ObservableCollection<TagInfo>();
        public TagListWindow(string filename, List<TagInfo> fileTagInfos, ReaderRow reader)
        {
            InitializeComponent();
            // Maps an antenna id to the number of entries for it across every tag's antenna
            // collection for this reader; only ids that appear here get a count label.
            Dictionary<int, int> antennaCount = new Dictionary<int, int>();
            this.Topmost = true;
            this.tagInfoGrid.ItemsSource = tagInfoData;
            SetupColumns();

            if (filename == "Strays")
            {
                foreach (var tag in fileTagInfos)
                {
                    // Tags with no entry for this reader still become grid rows but add nothing to
                    // the counts.
                    if (tag.Antennas.ContainsKey(reader))
                    {
                        foreach (var ant in tag.Antennas[reader])
                        {
                            if (!antennaCount.ContainsKey(ant))
                            {
                                antennaCount.Add(ant, 1);
                            }
                            else
                            {
                                antennaCount[ant]++;
                            }
                        }
                    }
                    tagInfoData.Add(tag);
                }
            }
            else
            {
                foreach (var tag in fileTagInfos)
                {
                    if (tag.Antennas.ContainsKey(reader))
                    {
                        foreach (var ant in tag.Antennas[reader])
                        {
                            if (!antennaCount.ContainsKey(ant))
                            {
                                antennaCount.Add(ant, 1);
                            }
                            else
                            {
                                antennaCount[ant]++;
                            }
                        }
                    }
                    tagInfoData.Add(tag);
                }
            }

            DrawAntennaCircle();
            DrawAntennaLabels();
            // Each count is placed at the point formula's offset from the centre, minus 10 pixels
            // on both axes; for example, antenna 2 is at angle -45 and radius 40, giving (28.3,
            // -28.3), so left = 280 + 28.3 - 10 = 298.3.
            foreach (var ant in antennaCount.Keys)
            {
                Point pnt = GetAntennaIDPoint(ant, Convert.ToInt32(CanvasHeight));
                Label newAntenna = new Label();
                newAntenna.Foreground = Brushes.Blue;
                newAntenna.Content = antennaCount[ant];
                Canvas.SetLeft(newAntenna, (CanvasWidth / 2) + pnt.X - 10);
                Canvas.SetTop(newAntenna, (CanvasHeight / 2) + pnt.Y - 10);
                antennaCanvas.Children.Add(newAntenna);
            }
        }

        /// <summary>
        /// Columns are built in code: a single text column bound to each TagInfo's EPC property.
        /// </summary>
        private void SetupColumns()
        {
            DataGridTextColumn epcColumn = new DataGridTextColumn();
            epcColumn.Header = "EPC";
            epcColumn.Binding = new Binding("EPC");
            tagInfoGrid.Columns.Add(epcColumn);
        }

        /// <summary>
        /// Returns an offset from the canvas centre in pixels, with y growing downward so that -90
        /// degrees points up. Ids 1 to 4 use radius 40 at their quadrant angle. With height 560,
        /// any other id gets minRadius 87 (280 * 0.31 = 86.8, rounded) and step 35, so id 14 gives
        /// ring 9 / 8 = 1, radius 122, sector 9 % 8 = 1, and angle -45.
        /// </summary>
        private Point GetAntennaIDPoint(int antennaID, int heightOfImage)
        {
            Point pnt;
            
            if (antennaID > 0 && antennaID < 5)
            {
                int radius = 40;
                int centerAngleCoords = GetCenterAngle(antennaID);
                pnt = new Point(radius * Math.Cos(Math.PI / 180 * centerAngleCoords), radius * Math.Sin(Math.PI / 180 * centerAngleCoords));
            }
            else
            {
                int minRadius = Convert.ToInt32(heightOfImage / 2 * 0.31);
                int step =  Convert.ToInt32(heightOfImage / 2 * 0.125);
                // With C# truncating division, id 0 gives (0 - 5) / 8 = 0 and (0 - 5) % 8 = -5, so
                // radius 87 and angle -315.
                int radius = ((antennaID - 5) / 8) * step + minRadius;
                int angle = ((antennaID - 5) % 8) * 45 - 90;
                pnt = new Point(radius * Math.Cos(Math.PI / 180 * angle), radius * Math.Sin(Math.PI / 180 * angle));
            }
            return pnt;
        }

        /// <summary>
        /// The angles put the quadrant centres for antennas 1 to 4 at top-left, top-right,
        /// bottom-right and bottom-left on screen; any other id yields 0.
        /// </summary>
        private int GetCenterAngle(int antenna)
        {
            switch (antenna)
            {
                case 1:
                    return -135;
                case 2:
                    return -45;
                case 3:
                    return 45;
                case 4:
                    return 135;
            }
            return 0;
        }

        /// <summary>
        /// Numbers 1 to 4 sit at radius 10, nearer the centre than their counts at radius 40.
        /// Numbers 5 to 52 use the same rings as the counts but start at angle -105 instead of -90,
        /// so each number sits 15 degrees counter-clockwise of its count, still inside the sector
        /// bounded by spokes at -67.5 and -112.5.
        /// </summary>
        private void DrawAntennaLabels()
        {
            for (int i = 1; i <=4; i++)
            {
                int radius = 10;
                int centerAngleCoords = GetCenterAngle(i);
                Label newAntenna = new Label();
                newAntenna.Foreground = Brushes.Black;
                newAntenna.Content = i;
                Canvas.SetLeft(newAntenna, (CanvasWidth / 2) + radius * Math.Cos(Math.PI / 180 * centerAngleCoords) - 10);
                Canvas.SetTop(newAntenna, (CanvasHeight / 2) + radius * Math.Sin(Math.PI / 180 * centerAngleCoords) - 10);
                antennaCanvas.Children.Add(newAntenna);
            }
            for (int i = 5; i <= 52; i++)
            {
                // Ring radii 87, 122, ... 262 each fall roughly midway between consecutive drawn
                // circles (70 and 105, 105 and 140, ...), so each of the 48 ids lands in its own
                // cell.
                int minRadius = Convert.ToInt32((CanvasHeight / 2) * 0.31);
                int step = Convert.ToInt32((CanvasWidth / 2) * 0.125);
                int radius = ((i - 5) / 8) * step + minRadius;
                int angle = ((i - 5) % 8) * 45 - 105;
                Label newAntenna = new Label();
                newAntenna.Foreground = Brushes.Black;
                newAntenna.Content = i;
                Canvas.SetLeft(newAntenna, (CanvasWidth / 2) + radius * Math.Cos(Math.PI / 180 * angle) - 10);
                Canvas.SetTop(newAntenna, (CanvasHeight / 2) + radius * Math.Sin(Math.PI / 180 * angle) - 10);
                antennaCanvas.Children.Add(newAntenna);

            }
        }
 
        /// <summary>
        /// Draws seven concentric circles, then spokes from radius 70 to 280 at 22.5 degrees minus
        /// multiples of 45, which bound the eight sectors of each ring. Last, a vertical and a
        /// horizontal diameter split the radius-70 circle into the four quadrants for antennas 1 to
        /// 4.
        /// </summary>
        private void DrawAntennaCircle()
        {
            int centerX = 280;
            double step = .125;
            
            for (int i = 0; i < 7; i++)
            {
                // Radii shrink from 280 at i = 0 to 70 at i = 6 (280 - 6 * 35).
                int inset = Convert.ToInt32(i * step * centerX);
                int radius = centerX - inset;
                antennaCanvas.Children.Add(CreateCircle(new Point(centerX, centerX), radius));
            }

            // This is 280 - 210 = 70, the smallest circle's radius, so the spokes start at its
            // edge.
            int minimum = centerX - Convert.ToInt32(6 * step * centerX);
            int maximum = centerX ;

            for (int i = 0; i < 9; i++)
            {
                double angle = i * -45 + 22.5;
                Line lineInside = new Line();
                lineInside.X1 = minimum * Math.Cos(Math.PI / 180 * angle) + centerX;
                lineInside.Y1 = minimum * Math.Sin(Math.PI / 180 * angle) + centerX;
                lineInside.X2 = maximum * Math.Cos(Math.PI / 180 * angle) + centerX;
                lineInside.Y2 = maximum * Math.Sin(Math.PI/180 * angle) + centerX;
                lineInside.Stroke = Brushes.Black;
                lineInside.StrokeThickness = 1;
                antennaCanvas.Children.Add(lineInside);
            }
            // This is the vertical diameter of the inner circle, from (280, 210) to (280, 350).
            Line line = new Line();
            line.X1 = minimum * Math.Cos(Math.PI / 180 * -90) + centerX;
            line.Y1 = minimum * Math.Sin(Math.PI / 180 * -90) + centerX;
            line.X2 = minimum * Math.Cos(Math.PI / 180 * 90) + centerX; 
            line.Y2 = minimum * Math.Sin(Math.PI / 180 * 90) + centerX;
            line.Stroke = Brushes.Black;
            line.StrokeThickness = 1;
            antennaCanvas.Children.Add(line);

           // This is the horizontal diameter of the inner circle, from (350, 280) to (210, 280).
           Line line2 = new Line();
           line2.X1 = minimum * Math.Cos(Math.PI / 180 * 0) + centerX;
           line2.Y1 = minimum * Math.Sin(Math.PI / 180 * 0) + centerX;
           line2.X2 = minimum * Math.Cos(Math.PI / 180 * 180) + centerX;
           line2.Y2 = minimum * Math.Sin(Math.PI / 180 * 180) + centerX;
           line2.Stroke = Brushes.Black;
           line2.StrokeThickness = 1;
           antennaCanvas.Children.Add(line2);
        }
        
        /// <summary>
        /// Canvas positions elements by their top-left corner, so the 2 * radius square bounding
        /// box is shifted back by radius on both axes to centre the circle on center.
        /// </summary>
        private Ellipse CreateCircle(Point center, int radius)
        {
            var ellipse = new Ellipse
            {
                Width = radius * 2,
                Height = radius * 2,
                StrokeThickness = 1,
                Stroke = Brushes.Black,
            };
            Canvas.SetLeft(ellipse, center.X - radius);
            Canvas.SetTop(ellipse, center.Y - radius);
            return ellipse;
        }
    }
}
