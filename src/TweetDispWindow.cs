/*
 * Builds the context menus of the tweet display window and keeps their check marks, enabled state
 * and visibility in step with the saved settings, the playback state and the current show mode.
 * Menu items that appear in more than one menu are kept in arrays, so each menu gets its own
 * instance from a fixed slot. The Opened handlers read and clear a one-shot remote-control flag to
 * decide whether the favorites items are shown. The climax-sort toggle saves the new setting first
 * and then refreshes the check mark, the mode label and the channel list order. Other helpers pick
 * the list box and viewport slot for the current mode and select the first or last fully visible
 * item.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Timers;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Threading;
using twitterAPforSV.Common;
using twitterAPforSV.Properties;
using twitterAPforSV.UIControl;
using twitterAPforSV.Control;
using System.Collections.Concurrent;
using System.Windows.Forms.Integration;
using System.Windows.Media.Effects;

namespace twitterAPforSV
{
  public partial class TweetDispWindow : Window
  {
    /// <summary>
    /// Repeated items come from arrays because a WPF element can have only one logical parent.
    /// Timeline uses slot 0 and search uses slot 1. The search expand view uses slot 2. The font
    /// array covers all five menus in the order timeline, all channel, search, search expand,
    /// recommend. So mMenuFont needs at least 5 entries, the hide and favorites arrays at least 3,
    /// and the sub-font arrays at least as many as mMenuFont.
    /// </summary>
    private void MakeContextMenu()
    {
      this.mContextMenuTimeline = new ContextMenu();
      this.mContextMenuAllChannel = new ContextMenu();
      this.mContextMenuSearch = new ContextMenu();
      this.mContextMenuSearchExpand = new ContextMenu();
      this.mContextMenuRecommend = new ContextMenu();
      // FontSize set on a ContextMenu is inherited by its items in WPF, so scaling each menu's
      // size for the current DPI here also scales every item added below.
      this.mContextMenuTimeline.FontSize = CommonProc.ConvertToCurrentDpi(this.mContextMenuTimeline.FontSize, AppConst.DpiDirection.DpiX);
      this.mContextMenuAllChannel.FontSize = CommonProc.ConvertToCurrentDpi(this.mContextMenuAllChannel.FontSize, AppConst.DpiDirection.DpiX);
      this.mContextMenuSearch.FontSize = CommonProc.ConvertToCurrentDpi(this.mContextMenuSearch.FontSize, AppConst.DpiDirection.DpiX);
      this.mContextMenuSearchExpand.FontSize = CommonProc.ConvertToCurrentDpi(this.mContextMenuSearchExpand.FontSize, AppConst.DpiDirection.DpiX);
      this.mContextMenuRecommend.FontSize = CommonProc.ConvertToCurrentDpi(this.mContextMenuRecommend.FontSize, AppConst.DpiDirection.DpiX);
      for (int index = 0; index < this.mMenuHideId.Length; ++index)
      {
        this.mMenuHideId[index] = new MenuItem();
        this.mMenuHideId[index].Header = Properties.Resources.MenuHideID;
        this.mMenuHideId[index].Click += new RoutedEventHandler(this.mMenuHideId_Click);
        // Hide items start disabled and are switched on only by UpdateMenuEnabled, based on the
        // mode and the list contents.
        this.mMenuHideId[index].IsEnabled = false;
      }
      for (int index = 0; index < this.mMenuHideKeyword.Length; ++index)
      {
        this.mMenuHideKeyword[index] = new MenuItem();
        this.mMenuHideKeyword[index].Header = Properties.Resources.MenuHideKeyword;
        this.mMenuHideKeyword[index].Click += new RoutedEventHandler(this.mMenuHideKeyword_Click);
        this.mMenuHideKeyword[index].IsEnabled = false;
      }
      this.mMenuDeleteDM = new MenuItem();
      this.mMenuDeleteDM.Header = Properties.Resources.MenuDeleteDM;
      this.mMenuDeleteDM.Click += new RoutedEventHandler(this.mMenuDeleteDM_Click);
      this.mMenuDeleteDM.IsEnabled = false;
      this.mMenuDeleteAllDM = new MenuItem();
      this.mMenuDeleteAllDM.Header = Properties.Resources.MenuDeleteAllDM;
      this.mMenuDeleteAllDM.Click += new RoutedEventHandler(this.mMenuDeleteAllDM_Click);
      this.mMenuDeleteAllDM.IsEnabled = false;
      // The font parent items get no Click handler; only their L, M and S children react to clicks
      // and show the check mark.
      for (int index = 0; index < this.mMenuFont.Length; ++index)
        this.mMenuFont[index] = new MenuItem()
        {
          Header = Properties.Resources.MenuFont
        };
      for (int index = 0; index < this.mMenuSubFontL.Length; ++index)
      {
        this.mMenuSubFontL[index] = new MenuItem();
        this.mMenuSubFontL[index].Header = Properties.Resources.MenuFontL;
        this.mMenuSubFontL[index].IsCheckable = true;
        this.mMenuSubFontL[index].Click += new RoutedEventHandler(this.mMenuSubFontL_Click);
      }
      for (int index = 0; index < this.mMenuSubFontM.Length; ++index)
      {
        this.mMenuSubFontM[index] = new MenuItem();
        this.mMenuSubFontM[index].Header = Properties.Resources.MenuFontM;
        this.mMenuSubFontM[index].IsCheckable = true;
        this.mMenuSubFontM[index].Click += new RoutedEventHandler(this.mMenuSubFontM_Click);
      }
      for (int index = 0; index < this.mMenuSubFontS.Length; ++index)
      {
        this.mMenuSubFontS[index] = new MenuItem();
        this.mMenuSubFontS[index].Header = Properties.Resources.MenuFontS;
        this.mMenuSubFontS[index].IsCheckable = true;
        this.mMenuSubFontS[index].Click += new RoutedEventHandler(this.mMenuSubFontS_Click);
      }
      // Children are paired by index, so slot 3 of each sub-font array ends up under the font menu
      // of the search expand view.
      for (int index = 0; index < this.mMenuFont.Length; ++index)
      {
        this.mMenuFont[index].Items.Add(this.mMenuSubFontL[index]);
        this.mMenuFont[index].Items.Add(this.mMenuSubFontM[index]);
        this.mMenuFont[index].Items.Add(this.mMenuSubFontS[index]);
      }
      this.mMenuSelectThemeTag = new MenuItem();
      this.mMenuSelectThemeTag.Header = Properties.Resources.MenuSelectThemeTag;
      // This item is created disabled with no Click handler; only UpdateMenuEnabled changes its
      // state, and only in Sequential mode.
      this.mMenuSelectThemeTag.IsEnabled = false;
      this.mMenuOpenTagHistory = new MenuItem();
      this.mMenuOpenTagHistory.Header = Properties.Resources.MenuOpenTagHistory;
      this.mMenuOpenTagHistory.Click += new RoutedEventHandler(this.mMenuOpenTagHistory_Click);
      this.mMenuClearThemeTag = new MenuItem();
      this.mMenuClearThemeTag.Header = Properties.Resources.MenuClearThemeTag;
      this.mMenuClearThemeTag.Click += new RoutedEventHandler(this.mMenuClearThemeTag_Click);
      this.mMenuChangeTagOnOff = new MenuItem();
      this.mMenuChangeTagOnOff.Header = Properties.Resources.MenuChangeTagOnOff;
      this.mMenuTagOnAll = new MenuItem();
      this.mMenuTagOnAll.Header = Properties.Resources.MenuTagOnAll;
      this.mMenuTagOnAll.Click += new RoutedEventHandler(this.mMenuTagOnAll_Click);
      this.mMenuTagOnChannelOnly = new MenuItem();
      this.mMenuTagOnChannelOnly.Header = Properties.Resources.MenuTagChannelOnly;
      this.mMenuTagOnChannelOnly.Click += new RoutedEventHandler(this.mMenuTagOnChannelOnly_Click);
      this.mMenuTagOnThemeOnly = new MenuItem();
      this.mMenuTagOnThemeOnly.Header = Properties.Resources.MenuTagThemeOnly;
      this.mMenuTagOnThemeOnly.Click += new RoutedEventHandler(this.mMenuTagOnThemeOnly_Click);
      this.mMenuChangeTagOnOff.Items.Add(this.mMenuTagOnAll);
      this.mMenuChangeTagOnOff.Items.Add(this.mMenuTagOnChannelOnly);
      this.mMenuChangeTagOnOff.Items.Add(this.mMenuTagOnThemeOnly);
      this.mMenuReply = new MenuItem();
      this.mMenuReply.Header = Properties.Resources.MenuReply;
      this.mMenuReply.Click += new RoutedEventHandler(this.mMenuReply_Click);
      this.mMenuReTweet = new MenuItem();
      this.mMenuReTweet.Header = Properties.Resources.MenuReTweet;
      this.mMenuReTweet.Click += new RoutedEventHandler(this.mMenuReTweet_Click);
      for (int index = 0; index < this.mMenuRegistFavorites.Length; ++index)
      {
        this.mMenuRegistFavorites[index] = new MenuItem();
        this.mMenuRegistFavorites[index].Header = Properties.Resources.MenuRegistFavorites;
        this.mMenuRegistFavorites[index].Click += new RoutedEventHandler(this.mMenuRegistFavorites_Click);
      }
      for (int index = 0; index < this.mMenuBrowseFavorites.Length; ++index)
      {
        this.mMenuBrowseFavorites[index] = new MenuItem();
        this.mMenuBrowseFavorites[index].Header = Properties.Resources.MenuBrowseFavorites;
        this.mMenuBrowseFavorites[index].Click += new RoutedEventHandler(this.mMenuBrowseFavorites_Click);
      }
      this.mMenuCloseExpand = new MenuItem();
      this.mMenuCloseExpand.Header = Properties.Resources.MenuCloseExpand;
      this.mMenuCloseExpand.Click += new RoutedEventHandler(this.mMenuCloseExpand_Click);
      this.mMenuSortClimaxOrder = new MenuItem();
      this.mMenuSortClimaxOrder.Header = Properties.Resources.MenuSortClimaxOrder;
      this.mMenuSortClimaxOrder.Click += new RoutedEventHandler(this.mMenuSortClimaxOrder_Click);
      // The timeline menu takes slot 0 of every shared array; the separators group reply and
      // favorites, hiding, theme tags, and font.
      this.mContextMenuTimeline.Items.Add(this.mMenuReply);
      this.mContextMenuTimeline.Items.Add(this.mMenuReTweet);
      this.mContextMenuTimeline.Items.Add(this.mMenuRegistFavorites[0]);
      this.mContextMenuTimeline.Items.Add(this.mMenuBrowseFavorites[0]);
      this.mContextMenuTimeline.Items.Add(new Separator());
      this.mContextMenuTimeline.Items.Add(this.mMenuHideId[0]);
      this.mContextMenuTimeline.Items.Add(this.mMenuHideKeyword[0]);
      this.mContextMenuTimeline.Items.Add(new Separator());
      this.mContextMenuTimeline.Items.Add(this.mMenuSelectThemeTag);
      this.mContextMenuTimeline.Items.Add(this.mMenuOpenTagHistory);
      this.mContextMenuTimeline.Items.Add(this.mMenuClearThemeTag);
      this.mContextMenuTimeline.Items.Add(this.mMenuChangeTagOnOff);
      this.mContextMenuTimeline.Items.Add(new Separator());
      this.mContextMenuTimeline.Items.Add(this.mMenuFont[0]);
      this.mContextMenuTimeline.Opened += new RoutedEventHandler(this.mContextMenuTimeline_Opened);
      // The all-channel menu holds only the sort toggle and font slot 1; it has no Opened handler,
      // so nothing is refreshed when it opens.
      this.mContextMenuAllChannel.Items.Add(this.mMenuSortClimaxOrder);
      this.mContextMenuAllChannel.Items.Add(this.mMenuFont[1]);
      // The search menu's first separator sits right after the favorites pair, so the Opened
      // handler that toggles the first separator hides the favorites block together with its
      // divider.
      this.mContextMenuSearch.Items.Add(this.mMenuRegistFavorites[1]);
      this.mContextMenuSearch.Items.Add(this.mMenuBrowseFavorites[1]);
      this.mContextMenuSearch.Items.Add(new Separator());
      this.mContextMenuSearch.Items.Add(this.mMenuHideId[1]);
      this.mContextMenuSearch.Items.Add(this.mMenuHideKeyword[1]);
      this.mContextMenuSearch.Items.Add(this.mMenuFont[2]);
      this.mContextMenuSearch.Opened += new RoutedEventHandler(this.mContextMenuSearch_Opened);
      // In the expand menu the first separator follows the close item, so the Opened handler
      // toggles the divider between close and the favorites pair.
      this.mContextMenuSearchExpand.Items.Add(this.mMenuCloseExpand);
      this.mContextMenuSearchExpand.Items.Add(new Separator());
      this.mContextMenuSearchExpand.Items.Add(this.mMenuRegistFavorites[2]);
      this.mContextMenuSearchExpand.Items.Add(this.mMenuBrowseFavorites[2]);
      this.mContextMenuSearchExpand.Items.Add(new Separator());
      this.mContextMenuSearchExpand.Items.Add(this.mMenuHideId[2]);
      this.mContextMenuSearchExpand.Items.Add(this.mMenuHideKeyword[2]);
      this.mContextMenuSearchExpand.Items.Add(this.mMenuFont[3]);
      this.mContextMenuSearchExpand.Opened += new RoutedEventHandler(this.mContextMenuSearchExpand_Opened);
      // The recommend menu holds the DM delete items and font slot 4.
      this.mContextMenuRecommend.Items.Add(this.mMenuDeleteDM);
      this.mContextMenuRecommend.Items.Add(this.mMenuDeleteAllDM);
      this.mContextMenuRecommend.Items.Add(new Separator());
      this.mContextMenuRecommend.Items.Add(this.mMenuFont[4]);
      // Only the channel list and the timeline tab get a menu attached in this method.
      this.lbChannel.ContextMenu = this.mContextMenuAllChannel;
      // Runs after every font child exists, so all five font menus open showing the stored size.
      this.UpdateMenuFontChecked();
      this.tabTimeline.ContextMenu = this.mContextMenuTimeline;
    }

    /// <summary>
    /// Takes the first saved hash tag entry whose network ID matches the current network and whose
    /// service ID matches the main service. If no entry matches, both ref arguments keep whatever
    /// the caller passed in. A null or empty second tag becomes string.Empty, but the first tag is
    /// copied as stored. An exception is logged, and hashTag1 may already have been set before the
    /// second lookup fails.
    /// </summary>
    private void GetCurrentHashTag(ref string hashTag1, ref string hashTag2)
    {
      try
      {
        List<SettingInfo.HashTag> hashTagList = new List<SettingInfo.HashTag>();
        SettingInfo.GetInstance().GetHashTag(ref hashTagList);
        foreach (SettingInfo.HashTag hashTag3 in hashTagList)
        {
          if (hashTag3.networkID == this.mCurrentNetworkID && hashTag3.serviceID == this.mMainServiceID)
          {
            hashTag1 = hashTag3.presentTag;
            hashTag2 = SettingInfo.GetInstance().GetHashTag2FromID(hashTag3.channelTag2ID).presentTag;
            hashTag2 = string.IsNullOrEmpty(hashTag2) ? string.Empty : hashTag2;
            break;
          }
        }
      }
      catch (Exception ex)
      {
        AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".GetCurrentHashTag " + ex.ToString());
      }
    }

    /// <summary>
    /// mIsTvRemoteControlClick works as a one-shot switch: the first opening after it is set hides
    /// the favorites items and clears the flag, and any later opening shows them again. The loops
    /// walk every slot of the favorites arrays, so items in the other menus change too. Hidden,
    /// unlike Collapsed, still reserves the items' space in the menu.
    /// </summary>
    private void mContextMenuSearchExpand_Opened(object sender, RoutedEventArgs e)
    {
      try
      {
        if (this.mIsTvRemoteControlClick)
        {
          this.mIsTvRemoteControlClick = false;
          for (int index = 0; index < this.mMenuRegistFavorites.Length; ++index)
            this.mMenuRegistFavorites[index].Visibility = Visibility.Hidden;
          for (int index = 0; index < this.mMenuBrowseFavorites.Length; ++index)
            this.mMenuBrowseFavorites[index].Visibility = Visibility.Hidden;
          // Only the first Separator found is toggled; the loop stops there, and any later
          // separators keep their state.
          for (int index = 0; index < this.mContextMenuSearchExpand.Items.Count; ++index)
          {
            if (this.mContextMenuSearchExpand.Items[index].GetType() == typeof (Separator))
            {
              ((FrameworkElement) this.mContextMenuSearchExpand.Items[index]).Visibility = Visibility.Hidden;
              break;
            }
          }
        }
        else
        {
          for (int index = 0; index < this.mMenuRegistFavorites.Length; ++index)
            this.mMenuRegistFavorites[index].Visibility = Visibility.Visible;
          for (int index = 0; index < this.mMenuBrowseFavorites.Length; ++index)
            this.mMenuBrowseFavorites[index].Visibility = Visibility.Visible;
          for (int index = 0; index < this.mContextMenuSearchExpand.Items.Count; ++index)
          {
            if (this.mContextMenuSearchExpand.Items[index].GetType() == typeof (Separator))
            {
              ((FrameworkElement) this.mContextMenuSearchExpand.Items[index]).Visibility = Visibility.Visible;
              break;
            }
          }
        }
      }
      catch (Exception ex)
      {
        AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".mContextMenuSearchExpand_Opened " + ex.ToString());
      }
    }

    /// <summary>
    /// Same one-shot rule as the expand menu's handler, applied to the plain search menu. Because
    /// the flag is cleared by whichever handler runs first, only one of the two menus sees it.
    /// </summary>
    private void mContextMenuSearch_Opened(object sender, RoutedEventArgs e)
    {
      try
      {
        if (this.mIsTvRemoteControlClick)
        {
          this.mIsTvRemoteControlClick = false;
          for (int index = 0; index < this.mMenuRegistFavorites.Length; ++index)
            this.mMenuRegistFavorites[index].Visibility = Visibility.Hidden;
          for (int index = 0; index < this.mMenuBrowseFavorites.Length; ++index)
            this.mMenuBrowseFavorites[index].Visibility = Visibility.Hidden;
          for (int index = 0; index < this.mContextMenuSearch.Items.Count; ++index)
          {
            if (this.mContextMenuSearch.Items[index].GetType() == typeof (Separator))
            {
              ((FrameworkElement) this.mContextMenuSearch.Items[index]).Visibility = Visibility.Hidden;
              break;
            }
          }
        }
        else
        {
          for (int index = 0; index < this.mMenuRegistFavorites.Length; ++index)
            this.mMenuRegistFavorites[index].Visibility = Visibility.Visible;
          for (int index = 0; index < this.mMenuBrowseFavorites.Length; ++index)
            this.mMenuBrowseFavorites[index].Visibility = Visibility.Visible;
          for (int index = 0; index < this.mContextMenuSearch.Items.Count; ++index)
          {
            if (this.mContextMenuSearch.Items[index].GetType() == typeof (Separator))
            {
              ((FrameworkElement) this.mContextMenuSearch.Items[index]).Visibility = Visibility.Visible;
              break;
            }
          }
        }
      }
      catch (Exception ex)
      {
        AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".mContextMenuSearch_Opened " + ex.ToString());
      }
    }

    /// <summary>
    /// Flips the stored climax-sort flag and copies it into mConfigDataFix, so the in-memory copy
    /// matches the saved config. It saves before touching the UI. If Save throws, the check mark,
    /// label and list order are not refreshed, but the flipped value is already in SettingInfo and
    /// mConfigDataFix.
    /// </summary>
    private void mMenuSortClimaxOrder_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        SettingInfo.ConfigData configData = new SettingInfo.ConfigData();
        SettingInfo instance = SettingInfo.GetInstance();
        instance.GetConfigData(ref configData);
        if (configData.sortAllChannelByClimax)
          configData.sortAllChannelByClimax = false;
        else
          configData.sortAllChannelByClimax = true;
        this.mConfigDataFix.sortAllChannelByClimax = configData.sortAllChannelByClimax;
        instance.SetConfigData(ref configData);
        instance.Save();
        // Check mark, label and list order are refreshed from the same new value, so all three
        // agree after one click.
        this.UpdateMenuSortClimaxOrder(configData.sortAllChannelByClimax);
        this.UpdateDispAllChannelSortMode(configData.sortAllChannelByClimax);
        this.SortAllChannelDisp(configData.sortAllChannelByClimax);
      }
      catch (Exception ex)
      {
        AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".mMenuSortClimaxOrder_Click " + ex.ToString());
      }
    }

    /// <summary>
    /// Mirrors the flag onto the menu item's check mark; the IsChecked value always equals the
    /// argument.
    /// </summary>
    private void UpdateMenuSortClimaxOrder(bool sortAllChannelByClimax)
    {
      try
      {
        if (sortAllChannelByClimax)
          this.mMenuSortClimaxOrder.IsChecked = true;
        else
          this.mMenuSortClimaxOrder.IsChecked = false;
      }
      catch (Exception ex)
      {
        AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".UpdateMenuSortClimaxOrder " + ex.ToString());
      }
    }

    /// <summary>
    /// Reorders lbChannel in place; an empty list returns before any dispatcher call.
    /// Dispatcher.Invoke runs the body synchronously on the list's UI thread. Only
    /// ChannelTweetControl items are collected, so any other item type is gone after the Clear and
    /// refill.
    /// </summary>
    private void SortAllChannelDisp(bool sortAllChannelByClimax)
    {
      try
      {
        if (this.lbChannel.Items.Count == 0)
          return;
        this.lbChannel.Dispatcher.Invoke(() =>
        {
          try
          {
            List<ChannelTweetControl> channelTweetControlList = new List<ChannelTweetControl>();
            for (int index = 0; index < this.lbChannel.Items.Count; ++index)
            {
              if (this.lbChannel.Items[index] is ChannelTweetControl channelTweetControl)
                channelTweetControlList.Add(channelTweetControl);
            }
            // In climax mode, channels with the larger sum of the two climax counts come first,
            // and ties go to the lower channelNo. For example, 3+2=5 against 4+0=4 puts the first
            // channel ahead (-1). Two sums of 5 on channels 12 and 8 put 8 first. Otherwise the
            // order is channelNo ascending. The sum is uint and wraps silently if it passes
            // uint.MaxValue.
            channelTweetControlList.Sort((item1, item2) =>
            {
              int num;
              if (sortAllChannelByClimax)
              {
                uint num1 = item1.ChannelData.tweetCountForClimax + item1.ChannelData.tweetCountForClimax2;
                uint num2 = item2.ChannelData.tweetCountForClimax + item2.ChannelData.tweetCountForClimax2;
                if (num1 < num2)
                  num = 1;
                else if (num1 > num2)
                  num = -1;
                else if (item1.ChannelData.channelNo > item2.ChannelData.channelNo)
                  num = 1;
                else
                  num = item1.ChannelData.channelNo < item2.ChannelData.channelNo ? -1 : 0;
              }
              else if (item1.ChannelData.channelNo > item2.ChannelData.channelNo)
                num = 1;
              else
                num = item1.ChannelData.channelNo < item2.ChannelData.channelNo ? -1 : 0;
              return num;
            });
            // List.Sort is not stable, so controls with equal keys, including equal channelNo, may
            // swap places between sorts.
            this.lbChannel.Items.Clear();
            for (int index = 0; index < channelTweetControlList.Count; ++index)
              this.lbChannel.Items.Add(channelTweetControlList[index]);
          }
          catch (Exception ex)
          {
            AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".SortAllChannelDisp1 " + ex.ToString());
          }
        });
      }
      catch (Exception ex)
      {
        AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".SortAllChannelDisp2 " + ex.ToString());
      }
    }

    /// <summary>
    /// Shows one of two resource strings as the sort-mode label; true selects Init1011 and false
    /// selects Init1010.
    /// </summary>
    private void UpdateDispAllChannelSortMode(bool sortAllChannelByClimax)
    {
      try
      {
        if (sortAllChannelByClimax)
          this.tblAllChannelSortMode.Text = Properties.Resources.Init1011;
        else
          this.tblAllChannelSortMode.Text = Properties.Resources.Init1010;
      }
      catch (Exception ex)
      {
        AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".UpdateDispAllChannelSortMode " + ex.ToString());
      }
    }

    /// <summary>
    /// Leaves the expanded result view by asking ChangeResultDispMode for the non-expanded mode
    /// with no target control.
    /// </summary>
    private void mMenuCloseExpand_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        this.ChangeResultDispMode(false, (ITweetControlBase) null);
      }
      catch (Exception ex)
      {
        AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".mMenuCloseExpand_Click " + ex.ToString());
      }
    }

    /// <summary>
    /// BIG is the starting value, so it is what gets checked if GetFontSize leaves the value
    /// unchanged. Any size other than BIG or MIDIUM checks S. Exactly one child per font menu ends
    /// up checked, across every slot.
    /// </summary>
    private void UpdateMenuFontChecked()
    {
      SettingInfo.FontSize size = SettingInfo.FontSize.BIG;
      SettingInfo.GetInstance().GetFontSize(ref size);
      for (int index = 0; index < this.mMenuFont.Length; ++index)
      {
        switch (size)
        {
          case SettingInfo.FontSize.BIG:
            this.mMenuSubFontL[index].IsChecked = true;
            this.mMenuSubFontM[index].IsChecked = false;
            this.mMenuSubFontS[index].IsChecked = false;
            break;
          case SettingInfo.FontSize.MIDIUM:
            this.mMenuSubFontL[index].IsChecked = false;
            this.mMenuSubFontM[index].IsChecked = true;
            this.mMenuSubFontS[index].IsChecked = false;
            break;
          default:
            this.mMenuSubFontL[index].IsChecked = false;
            this.mMenuSubFontM[index].IsChecked = false;
            this.mMenuSubFontS[index].IsChecked = true;
            break;
        }
      }
    }

    /// <summary>
    /// Sets per-mode enabled state for the current list. AllChannel has no case here, so nothing
    /// changes in that mode. Only the items of the current mode's slot are touched, and the others
    /// keep their previous state.
    /// </summary>
    private void UpdateMenuEnabled(ListBox list)
    {
      switch (this.mCurrentShowMode)
      {
        case AppConst.TweetShowMode.Sequential:
          // While playing, Hide ID needs more than one item: a list of 1 leaves it disabled, while
          // 2 enables it. Selecting a theme tag is allowed only when not playing and the list has
          // items.
          if (this.mSvStatus == AppConst.SVStatus.Playing)
          {
            this.mMenuHideId[0].IsEnabled = list.Items.Count > 1;
            this.mMenuSelectThemeTag.IsEnabled = false;
          }
          else
          {
            this.mMenuHideId[0].IsEnabled = list.Items.Count != 0;
            this.mMenuSelectThemeTag.IsEnabled = list.Items.Count != 0;
          }
          this.mMenuHideKeyword[0].IsEnabled = false;
          this.mMenuReply.IsEnabled = true;
          this.mMenuReTweet.IsEnabled = true;
          this.mMenuRegistFavorites[0].IsEnabled = true;
          this.mMenuBrowseFavorites[0].IsEnabled = true;
          this.UpdateMenuTagOnOff();
          break;
        case AppConst.TweetShowMode.SceneSearch:
          // Scene search decisions depend on the selected control; with no selection, or one that
          // is not an ITweetControlBase, the method logs a warning and leaves every item
          // unchanged.
          if (!(list.SelectedItem is ITweetControlBase selectedItem))
          {
            AppLog.OutLog(AppLog.LogLevel.Warning, "[シーン検索]サブメニュー状態更新 選択コントロールが無いので終了");
            return;
          }
          // Edge results always set slot 2, whether or not the scene search view is open, and only
          // Hide ID can be enabled, and only when the list has items.
          if (selectedItem.GetControlType() == AppConst.ControlType.SearchResultEdge)
          {
            this.mMenuHideId[2].IsEnabled = list.Items.Count != 0;
            this.mMenuHideKeyword[2].IsEnabled = false;
            this.mMenuRegistFavorites[2].IsEnabled = false;
            this.mMenuBrowseFavorites[2].IsEnabled = false;
            break;
          }
          // Program results disable hide and favorites items, in slot 2 when the scene search view
          // is open and slot 1 when it is not.
          if (selectedItem.GetControlType() == AppConst.ControlType.SearchResultProgram)
          {
            if (this.mMainWnd.mSceneSearchState.isOpen)
            {
              this.mMenuHideId[2].IsEnabled = false;
              this.mMenuHideKeyword[2].IsEnabled = false;
              this.mMenuRegistFavorites[2].IsEnabled = false;
              this.mMenuBrowseFavorites[2].IsEnabled = false;
              break;
            }
            this.mMenuHideId[1].IsEnabled = false;
            this.mMenuHideKeyword[1].IsEnabled = false;
            this.mMenuRegistFavorites[1].IsEnabled = false;
            this.mMenuBrowseFavorites[1].IsEnabled = false;
            break;
          }
          // Any other result enables Hide ID and the favorites items in the slot matching the open
          // state, while Hide keyword stays disabled.
          if (this.mMainWnd.mSceneSearchState.isOpen)
          {
            this.mMenuHideId[2].IsEnabled = true;
            this.mMenuHideKeyword[2].IsEnabled = false;
            this.mMenuRegistFavorites[2].IsEnabled = true;
            this.mMenuBrowseFavorites[2].IsEnabled = true;
            break;
          }
          this.mMenuHideId[1].IsEnabled = true;
          this.mMenuHideKeyword[1].IsEnabled = false;
          this.mMenuRegistFavorites[1].IsEnabled = true;
          this.mMenuBrowseFavorites[1].IsEnabled = true;
          break;
        case AppConst.TweetShowMode.Recommend:
          // Both DM delete items follow list emptiness, and the first recommend entry is selected,
          // or the selection is cleared, in the same step.
          this.mMenuDeleteDM.IsEnabled = list.Items.Count != 0;
          this.mMenuDeleteAllDM.IsEnabled = list.Items.Count != 0;
          this.lbRecommend.SelectedIndex = list.Items.Count != 0 ? 0 : -1;
          break;
      }
    }

    /// <summary>
    /// Passes the login account only in Recommend mode and an empty string in every other mode. It
    /// then empties the current mode's list and drops mSelectedItem, so no stale selection points
    /// at a removed control. Any failure is logged at Fatal level.
    /// </summary>
    private void UpdateListBox()
    {
      try
      {
        string account = string.Empty;
        if (this.mCurrentShowMode == AppConst.TweetShowMode.Recommend)
          account = this.mMainWnd.LoginAccount;
        TwitterAPControl.GetInstance().ChangeTweetViewMode(this.mCurrentShowMode, account);
        this.GetCurrentListBox().Items.Clear();
        this.mSelectedItem = (TweetControl) null;
      }
      catch (Exception ex)
      {
        AppLog.OutLog(AppLog.LogLevel.Fatal, this.GetType().FullName + ".tbDispMode_SelectionChanged " + ex.ToString());
      }
    }

    /// <summary>
    /// Every mode other than Sequential, AllChannel and SceneSearch resolves to lbRecommend.
    /// </summary>
    private ListBox GetCurrentListBox()
    {
      ListBox listBox;
      switch (this.mCurrentShowMode)
      {
        case AppConst.TweetShowMode.Sequential:
          listBox = this.lbTimeline;
          break;
        case AppConst.TweetShowMode.AllChannel:
          listBox = this.lbChannel;
          break;
        case AppConst.TweetShowMode.SceneSearch:
          listBox = this.lbSceneSearch;
          break;
        default:
          listBox = this.lbRecommend;
          break;
      }
      return listBox;
    }

    /// <summary>
    /// Each item's top-left corner is converted to screen coordinates and back into the list's
    /// coordinates, giving its Y offset inside the list. Every item must be both a FrameworkElement
    /// and an ITweetControlBase for the casts below to work. mIsScrollDownNoControl is reset first
    /// and set again only in one fallback case.
    /// </summary>
    private void SelectListItemInDisplay(ListBox listBox, bool isTop)
    {
      this.mIsScrollDownNoControl = false;
      if (isTop)
      {
        bool flag = false;
        // Picks the first non-dummy item whose top edge is at or below the list's top (Y >= 0),
        // meaning it is not cut off above.
        for (int index = 0; index < listBox.Items.Count; ++index)
        {
          FrameworkElement frameworkElement = listBox.Items[index] as FrameworkElement;
          if (listBox.PointFromScreen(frameworkElement.PointToScreen(new System.Windows.Point(0.0, 0.0))).Y >= 0.0 && !((ITweetControlBase) frameworkElement).IsDummy())
          {
            this.ChangeControlSelect(listBox, index);
            flag = true;
            break;
          }
        }
        // The scroll fallback runs only when no item qualified and playback is on; otherwise the
        // method stops here.
        if (flag || this.mSvStatus != AppConst.SVStatus.Playing)
          return;
        // Scrolls the second-to-last item into view when there are at least two items, and marks
        // that the scroll happened without a selection.
        if (listBox.Items.Count > 1)
          listBox.ScrollIntoView(listBox.Items[listBox.Items.Count - 2] as TweetControl);
        this.mIsScrollDownNoControl = true;
      }
      else
      {
        // Searches from the bottom for the last item whose bottom edge fits in the viewport,
        // allowing 1.5 pixels of tolerance. For example, with a viewport of 400, an item at Y 350
        // and height 51 gives 350+51-1.5=399.5 <= 400, so it is chosen. If no item fits, nothing
        // is selected.
        for (int index1 = listBox.Items.Count - 1; index1 >= 0; --index1)
        {
          FrameworkElement frameworkElement = listBox.Items[index1] as FrameworkElement;
          double y = listBox.PointFromScreen(frameworkElement.PointToScreen(new System.Windows.Point(0.0, 0.0))).Y;
          if (y + frameworkElement.ActualHeight - 1.5 <= this.GetScrollViewportHeight())
          {
            int index2 = index1;
            // A trailing dummy item is never selected; the one above it is used instead.
            if (index1 == listBox.Items.Count - 1 && (listBox.Items[index1] as ITweetControlBase).IsDummy())
              index2 = index1 - 1;
            this.ChangeControlSelect(listBox, index2);
            break;
          }
        }
      }
    }

    /// <summary>
    /// Stores the viewport height in the slot of the current mode, with the same mode-to-slot
    /// mapping as GetCurrentListBox, so any unknown mode writes the recommend slot.
    /// </summary>
    private void SetScrollViewportHeight(double height)
    {
      if (this.mCurrentShowMode == AppConst.TweetShowMode.Sequential)
        this.mTimelineScrollViewportHeight = height;
      else if (this.mCurrentShowMode == AppConst.TweetShowMode.AllChannel)
        this.mAllChannelScrollViewportHeight = height;
      else if (this.mCurrentShowMode == AppConst.TweetShowMode.SceneSearch)
        this.mSceneSearchScrollViewportHeight = height;
      else
        this.mRecommendScrollViewportHeight = height;
    }
  }
}
