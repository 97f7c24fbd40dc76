/*
 * Shows a progress bar and label bound to a ViewMd_ProgBar instance; SetNowVal turns a raw count
 * into a percentage of MaxVal, updates that instance and keeps the result in ProgressPer.
 */
using System.Windows;
using System.Windows.Controls;

namespace AllCoinProgram
{
    /// <summary>
    /// UC_ProgressBar.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class UC_ProgressBar : UserControl
    {
        public double ProgressPer = 0;
        public double MaxVal = 0;
        public ViewMd_ProgBar ViewMd_PbData = new ViewMd_ProgBar(0, "0%");

        public int count = 0;
        
        public UC_ProgressBar()
        {
            InitializeComponent();            
            x_grid.DataContext = this.ViewMd_PbData;
        }
        public UC_ProgressBar(double MaxVal, string txtblk)
        {
            InitializeComponent();
            x_Txtblk.Text = txtblk;
            this.MaxVal = MaxVal;
            x_grid.DataContext = this.ViewMd_PbData;
        }
        public void SetNowVal(double _val)
        {
            // Example: MaxVal 200 and value 50 give 25, shown as "25.0% (50/200)". With MaxVal
            // still 0, the division gives infinity or NaN instead of throwing.
            double _tmpval = (_val) / MaxVal * 100;
            ViewMd_PbData.X_ProgVal = _tmpval;
            ViewMd_PbData.X_Text = string.Format("{0:0.0}% ({1}/{2})", _tmpval, _val, MaxVal);
            this.ProgressPer = _tmpval;
        }
        public void SetTxtBlk(string _txtblk)
        {
            x_Txtblk.Text = _txtblk;
        }
    }
}
