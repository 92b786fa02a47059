/*
 * Reads two frame lists from text boxes, runs the Data evaluation and redraws the graph through
 * Visual. The evaluate button also writes the report. Each refresh reparses both boxes, so the
 * results follow the current text.
 */
using Microsoft.Win32;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Tes {
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window {

        /// <summary>
        /// Set only after the drawing component exists, so the checkbox handlers skip refresh if
        /// they are raised earlier.
        /// </summary>
        bool ready;

        public MainWindow() {
            InitializeComponent();
            initializeDrawComponent();
            ready = true;
        }

        private void butEva_Click(object sender, RoutedEventArgs e) {
            refresh();
            try {
                data.printPerformance();
            } catch (Exception ex) {
                // report.txt could not be written, for example in a read-only folder.
                MessageBox.Show(ex.Message, "Report not written");
            }
        }

        private void refresh() {
            loadData();
            data.evaluate();
            // The graph is rebuilt only when the input frames cover a span greater than zero.
            if (this.data.frame_size > 0)
                this.visual.GraphConstruct();
        }

        public void initializeDrawComponent() {
            visual = new Visual(this);
            this.image.Source = visual.drawingImage;
        }

        public Visual visual;


        public Data data = new Data();

        
        private void loadData() {
            string splitBy = ",";
            // Any underscore in a box switches its separator from comma to underscore. Example:
            // 10_20_50 splits on underscores.
            if (txtGT.Text.Contains("_")) splitBy = "_";
            data.listK_gt = TheTool.splitText_getListInt(txtGT.Text, splitBy);

            splitBy = ",";
            if (txtK.Text.Contains("_")) splitBy = "_";
            data.listK_a = TheTool.splitText_getListInt(txtK.Text, splitBy);
        }

        private void checkV_Tick_Checked(object sender, RoutedEventArgs e)
        {
            if (ready)
            {
                refresh();
            }
        }

        private void checkKeyID_Checked(object sender, RoutedEventArgs e)
        {
            if (ready)
            {
                refresh();
            }
        }

        private void butManual_Click(object sender, RoutedEventArgs e)
        {
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Ends the whole process when the window closes.
            Environment.Exit(0);
        }
    }
}
