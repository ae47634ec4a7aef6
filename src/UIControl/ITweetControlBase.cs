/*
 * Contract for tweet UI controls covering font sizing, dummy detection, selection, focus, key
 * handling, control type and a 64-bit ID.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using static twitterAPforSV.AppConst;

namespace twitterAPforSV.UIControl
{
    public interface ITweetControlBase
    {
        /// <summary>
        /// 文字サイズ変更
        /// </summary>
        void SetFontSize(string fontSizeStr);


        /// <summary>
        /// ダミーか？
        /// </summary>
        bool IsDummy();


        void Select(bool isSelect);
        void GotFocus();
        void LostFocus();
        /// <summary>
        /// The signature matches a WPF PreviewKeyDown handler, so implementers can attach it to
        /// that event directly.
        /// </summary>
        void UserControl_PreviewKeyDown(object sender, KeyEventArgs e);

        ControlType GetControlType();


        UInt64 GetID();

    }

}
