using System.Windows.Controls;

namespace twitterAPforSV.UIControl
{
    /// <summary>
    /// DispSearchTag.xaml の相互作用ロジック
    /// </summary>
    public partial class DispSearchTag : UserControl
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public DispSearchTag()
        {
            InitializeComponent();
        }
    }
}
