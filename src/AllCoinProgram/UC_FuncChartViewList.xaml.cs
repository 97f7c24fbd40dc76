/*
 * Shows a list of ViewMd_Config rows built from CMN_VAR.ListviewData and keeps them sorted,
 * filtered and checkable. Each row object is held twice: in listViewData, which the ListView
 * displays, and in listData, keyed by GraphLineKey, which the background pass walks. While the
 * control is loaded, a background task re-sorts the view through the Dispatcher on a timer and
 * then prunes stale queue data, so the next sort sees updated values. The settings dialog, search
 * box, header clicks and Ctrl+drag selection change the fields and row flags that this loop and
 * the view read.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace AllCoinProgram
{
    /// <summary>
    /// UC_FuncChartViewList.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class UC_FuncChartViewList : UserControl
    {
        /// <summary>
        /// Created anew each time the sort loop starts and cancelled in Unloaded; the loop checks
        /// it only at the top of a pass, so stopping can lag by up to OrderDelay seconds.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Time of the most recent search keystroke; a delayed handler compares against it to tell
        /// whether a newer keystroke arrived.
        /// </summary>
        private DateTime _lastTextChangedTime;
        /// <summary>
        /// True from a Ctrl+press outside a checkbox until the left button is released; MouseMove
        /// resizes the rectangle only while it is set.
        /// </summary>
        private bool isDragging;
        private Point startPoint;

        /// <summary>
        /// Raised with code 1 by ChangeColorClick and with code 2 after a double-click.
        /// </summary>
        public event DEL.DelListviewContextMenu ExcuteMainFuncEvent = null;
        public ObservableCollection<ViewMd_Config> listViewData = null;
        /// <summary>
        /// Holds the same instances as listViewData, so queue updates made through it show in the
        /// displayed rows; a null key is stored under the empty string.
        /// </summary>
        public ConcurrentDictionary<string, ViewMd_Config> listData = new ConcurrentDictionary<string, ViewMd_Config>();

        /// <summary>
        /// Sort settings read by the background loop on every pass; the defaults sort every 5
        /// seconds by APM, descending.
        /// </summary>
        private bool OrderCheck = true;
        private int OrderDelay = 5;
        private int HeaderComboboxIndex = 0;
        private int OrderComboboxIndex = 0;
        /// <summary>
        /// Pairs Loaded with Unloaded so only one sort loop runs, even when Loaded fires more than
        /// once.
        /// </summary>
        private bool loaded = false;
        public bool AllCheckFlag = false;
        /// <summary>
        /// One direction flag shared by all columns; a header click uses it and then flips it.
        /// </summary>
        private bool SortFlag = true;

        public UC_FuncChartViewList()
        {
            InitializeComponent();
            // A new ViewMd_Config is built from each shared entry, so the rows here are separate
            // objects from those in CMN_VAR.ListviewData.
            List<ViewMd_Config> configList = new List<ViewMd_Config>();
            foreach (ViewMd_Config config in CMN_VAR.ListviewData)
                configList.Add(new ViewMd_Config(config));
            listViewData = new ObservableCollection<ViewMd_Config>(configList);
            x_listView.ItemsSource = listViewData;
            // With recycling virtualization, only rows near the viewport have containers, so
            // ContainerFromItem returns null for the rest and the loops below skip them.
            VirtualizingPanel.SetIsVirtualizing(x_listView, true);
            VirtualizingPanel.SetVirtualizationMode(x_listView, VirtualizationMode.Recycling);
            foreach (ViewMd_Config item in listViewData)
            {
                // When keys repeat, the first row keeps the slot and later rows are left out of
                // the queue refresh.
                if (!listData.ContainsKey(item.GraphLineKey ?? ""))
                    listData.TryAdd(item.GraphLineKey ?? "", item);
            }
            this.Loaded += UC_FuncChartViewList_Loaded;
            this.Unloaded += UC_FuncChartViewList_Unloaded;
        }

        /// <summary>
        /// Switches the current thread's culture and swaps the merged string dictionary. "ko" loads
        /// Korean strings and any other code loads English; new CultureInfo throws on an unknown
        /// culture name.
        /// </summary>
        public void SetLanguage(string cultureCode)
        {
            CultureInfo culture = new CultureInfo(cultureCode);
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;

            ResourceDictionary newDict = new ResourceDictionary();
            switch (cultureCode)
            {
                case "ko":
                    newDict.Source = new Uri("pack://application:,,,/UC_LanguageMode/StringResources.ko.xaml");
                    break;
                default:
                    newDict.Source = new Uri("pack://application:,,,/UC_LanguageMode/StringResources.en.xaml");
                    break;
            }

            ResourceDictionary oldDict = null;
            foreach (ResourceDictionary dict in this.Resources.MergedDictionaries)
            {
                // Finds the existing string dictionary by a substring of its source path.
                if (dict.Source != null && dict.Source.OriginalString.Contains("StringResources"))
                {
                    oldDict = dict;
                    break;
                }
            }

            if (oldDict != null)
            {
                // Inserting at the old index keeps the dictionary's precedence, because a later
                // merged dictionary overrides an earlier one.
                int index = this.Resources.MergedDictionaries.IndexOf(oldDict);
                this.Resources.MergedDictionaries.Remove(oldDict);
                this.Resources.MergedDictionaries.Insert(index, newDict);
            }
            else
            {
                this.Resources.MergedDictionaries.Add(newDict);
            }
        }

        private void ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            // Once containers exist, the keys of the rows on screen are written to the console.
            if (x_listView.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
            {
                PrintVisibleItems();
            }
        }

        private void UC_FuncChartViewList_Loaded(object sender, RoutedEventArgs e)
        {
            if (!loaded)
            {
                ListviewOrderByThread();
                loaded = true;
            }
        }

        private void UC_FuncChartViewList_Unloaded(object sender, RoutedEventArgs e)
        {
            if (loaded)
            {
                // Cancelling throws inside the loop on its next pass; that exception is caught and
                // logged there.
                _cancellationTokenSource.Cancel();
                loaded = false;
            }
        }

        //주기적으로 리스트뷰 정렬
        private void ListviewOrderByThread()
        {
            _cancellationTokenSource = new CancellationTokenSource();
            CancellationToken token = _cancellationTokenSource.Token;
            // Captured by the task and kept across passes. While the API loads, the first pass
            // sorts by Number and sets it, and later passes only sleep until loading ends. If
            // loading starts again, no new Number sort happens, because the flag is never reset.
            bool isNumberSort = false;

            Task.Run(() =>
            {
                try
                {
                    while (true)
                    {
                        token.ThrowIfCancellationRequested();
                        if (OrderCheck)
                        {
                            // Index 0 or any unknown index means APM, 1 VolumeKRW, 2
                            // FluctuationRate, 3 ChangePercent. These strings are property names
                            // on ViewMd_Config that SortDescription looks up.
                            string header = "APM";
                            if (HeaderComboboxIndex == 1) header = "VolumeKRW";
                            else if (HeaderComboboxIndex == 2) header = "FluctuationRate";
                            else if (HeaderComboboxIndex == 3) header = "ChangePercent";

                            if (CMN_VAR.isApiLoading && !isNumberSort)
                            {
                                header = "Number";
                                isNumberSort = true;
                            }
                            else if (CMN_VAR.isApiLoading && isNumberSort)
                            {
                                // continue also skips QueueDataRefresh, so stale queues are not
                                // pruned while loading with the Number sort already applied.
                                Thread.Sleep(OrderDelay * 1000);
                                continue;
                            }

                            ListSortDirection sortDirection = ListSortDirection.Descending;
                            // Index 1 is ascending; every other index is descending.
                            if (OrderComboboxIndex == 1) sortDirection = ListSortDirection.Ascending;

                            // The collection view belongs to the UI thread. Invoke blocks this
                            // task until the sort and refresh finish, so passes never overlap.
                            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                            {
                                ICollectionView view = CollectionViewSource.GetDefaultView(listViewData);
                                if (view != null)
                                {
                                    view.SortDescriptions.Clear();
                                    view.SortDescriptions.Add(new SortDescription(header, sortDirection));
                                    view.Refresh();
                                }
                            }));
                        }
                        // The pause and the queue pruning run even when OrderCheck is off. The
                        // next pass starts after the pruning, so a sort sees pruned values about
                        // OrderDelay seconds later.
                        Thread.Sleep(OrderDelay * 1000);
                        QueueDataRefresh();
                    }
                }
                catch (Exception ex)
                {
                    // Cancellation and any other error both end the loop. A new loop starts only
                    // after an Unloaded followed by a Loaded.
                    Console.WriteLine(string.Format("ListviewOrderByThread() 작업 취소됨\n{0}", ex));
                }
            }, token);
        }

        //5초 이상 틱이 없는 항목의 큐 데이터 갱신
        private void QueueDataRefresh()
        {
            // Runs on the background task; enumerating a ConcurrentDictionary does not throw if
            // entries change during the walk.
            foreach (KeyValuePair<string, ViewMd_Config> pair in listData)
            {
                // The result is null when LastTickDateTime is null, and such rows are skipped.
                // Example: last tick at 12:00:00 and now 12:00:07 gives 7 seconds, which is at
                // least 5, so the row is pruned.
                TimeSpan? elapsed = DateTime.Now - pair.Value.LastTickDateTime;
                if (elapsed.HasValue && elapsed.Value.TotalSeconds >= 5)
                {
                    pair.Value.tsQueue.RemoveOldData();
                    pair.Value.tsQueue.CalculateRateChange(null);
                    try
                    {
                        // APM becomes the count left after pruning, so a row with no new ticks
                        // drops toward zero until ticks resume. The try keeps one failing row from
                        // stopping the walk over the others.
                        if (pair.Value.AskOrBidQueue._queue.Count() > 0)
                        {
                            pair.Value.AskOrBidQueue.RemoveOldData();
                            pair.Value.APM = pair.Value.AskOrBidQueue._queue.Count();
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(string.Format("{0}", ex));
                    }
                }
            }
        }

        /// <summary>
        /// Debug output: only rows that have a container and overlap the list's visible area are
        /// printed; errors are logged and swallowed.
        /// </summary>
        private void PrintVisibleItems()
        {
            try
            {
                Console.WriteLine("----------------------------------------------------------------------");
                foreach (object item in x_listView.Items)
                {
                    ListViewItem listViewItem = x_listView.ItemContainerGenerator.ContainerFromItem(item) as ListViewItem;
                    ViewMd_Config config = item as ViewMd_Config;
                    if (listViewItem != null && IsUserVisible(listViewItem, x_listView))
                    {
                        Console.WriteLine(config.GraphLineKey);
                    }
                }
                Console.WriteLine("----------------------------------------------------------------------");
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
            }
        }

        private bool IsUserVisible(FrameworkElement element, FrameworkElement container)
        {
            if (!element.IsVisible)
                return false;

            // Maps the element's own bounds into container coordinates. A partial overlap with the
            // container's area counts as visible.
            Rect bounds = element.TransformToAncestor(container).TransformBounds(new Rect(new Point(0, 0), element.RenderSize));
            Rect rect = new Rect(new Point(0, 0), container.RenderSize);
            return rect.IntersectsWith(bounds);
        }

        /// <summary>
        /// Flips the stored flag instead of reading the checkbox. Only rows shown by the current
        /// search are changed, and hidden rows keep their state.
        /// </summary>
        public void x_AllCheckBox_Click(object sender, RoutedEventArgs e)
        {
            AllCheckFlag = !AllCheckFlag;
            for (int i = 0; i < listViewData.Count; i++)
            {
                if (listViewData[i].Visibility == Visibility.Visible)
                    listViewData[i].IsChecked = AllCheckFlag;
            }
        }

        private void x_OneCheckBox_Click(object sender, RoutedEventArgs e)
        {
            AllCheckProc();
        }

        /// <summary>
        /// Every row counts here, including rows hidden by the search. An empty list leaves the
        /// header box checked.
        /// </summary>
        private void AllCheckProc()
        {
            AllCheckFlag = true;
            for (int i = 0; i < listViewData.Count; i++)
            {
                if (!listViewData[i].IsChecked)
                {
                    AllCheckFlag = false;
                    break;
                }
            }
            x_AllCheckBox.IsChecked = AllCheckFlag;
        }

        /// <summary>
        /// The header's Name is used as the sort property, so it must match a ViewMd_Config
        /// property. Example: clicking A sorts descending; clicking B next sorts ascending, because
        /// the flag is shared. While OrderCheck is on, the next background pass replaces this sort.
        /// </summary>
        private void GridViewColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            ICollectionView view = CollectionViewSource.GetDefaultView(listViewData);
            GridViewColumnHeader header = sender as GridViewColumnHeader;
            if (view != null)
            {
                view.SortDescriptions.Clear();
                if (SortFlag)
                {
                    view.SortDescriptions.Add(new SortDescription(header.Name, ListSortDirection.Descending));
                    SortFlag = false;
                }
                else
                {
                    view.SortDescriptions.Add(new SortDescription(header.Name, ListSortDirection.Ascending));
                    SortFlag = true;
                }
                view.Refresh();
            }
        }

        private void ChangeColorClick(object sender, RoutedEventArgs e)
        {
            ExcuteMainFuncEvent.Invoke(1);
        }

        private void OpenFileClick(object sender, RoutedEventArgs e)
        {
        }

        private void EditFileClick(object sender, RoutedEventArgs e)
        {
        }

        private void OpenFolderClick(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Debounce: each keystroke stamps the time and waits 200 ms, and the filter runs only if
        /// no newer keystroke came in that window. Example: keys at 0 and 150 ms; the first wakes
        /// at 200 ms and sees 50 ms, so it skips; the second wakes at 350 ms and sees 200 ms, so it
        /// filters.
        /// </summary>
        private async void SearchBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                _lastTextChangedTime = DateTime.Now;
                await Task.Delay(200);
                if ((DateTime.Now - _lastTextChangedTime).TotalMilliseconds >= 200)
                {
                    // Matching is a prefix test, made case-insensitive by lowering both strings;
                    // empty text shows every row.
                    string searchText = x_searchTxtbox.Text.ToLower();
                    await Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                        foreach (ViewMd_Config config in listViewData)
                        {
                            string key = config.GraphLineKey ?? "";
                            if (string.IsNullOrEmpty(searchText))
                            {
                                config.Visibility = Visibility.Visible;
                            }
                            else if (key.ToLower().StartsWith(searchText))
                            {
                                config.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                config.Visibility = Visibility.Collapsed;
                            }
                        }
                        ICollectionView view = CollectionViewSource.GetDefaultView(listViewData);
                        // Visibility is set on the row objects; the refresh re-evaluates the view
                        // after all rows are updated.
                        view.Refresh();
                    }, DispatcherPriority.Background);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(string.Format("{0}", ex));
            }
        }

        /// <summary>
        /// Loads the current sort settings into the modal dialog and copies them back only when it
        /// returns true; the loop uses the new values on its next pass. int.Parse throws when the
        /// delay text is not an integer.
        /// </summary>
        private void Config_BtnClick(object sender, RoutedEventArgs e)
        {
            NW_ListviewConfig configWindow = new NW_ListviewConfig();
            configWindow.SetLanguage(WsClientLib.ClientBaseData.LanguageMode);
            configWindow.x_delay.Text = OrderDelay.ToString();
            configWindow.x_header_cbbox.SelectedIndex = HeaderComboboxIndex;
            configWindow.x_order_cbbox.SelectedIndex = OrderComboboxIndex;
            configWindow.x_orderCheckbox.IsChecked = OrderCheck;
            configWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            configWindow.ShowDialog();

            if (configWindow.DialogResult.HasValue && configWindow.DialogResult.Value)
            {
                OrderDelay = int.Parse(configWindow.x_delay.Text.ToString());
                HeaderComboboxIndex = configWindow.x_header_cbbox.SelectedIndex;
                OrderComboboxIndex = configWindow.x_order_cbbox.SelectedIndex;
                OrderCheck = configWindow.x_orderCheckbox.IsChecked.Value;
            }
        }

        //Ctrl + 드래그로 다중 선택
        private void MyListView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A Ctrl+press on a checkbox, or on anything inside one, returns early so the checkbox
            // handles the click and no drag starts.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                Point position = e.GetPosition(x_listView);
                HitTestResult hitResult = VisualTreeHelper.HitTest(x_listView, position);
                if (hitResult != null)
                {
                    DependencyObject hit = hitResult.VisualHit;
                    while (hit != null && !(hit is CheckBox))
                    {
                        hit = VisualTreeHelper.GetParent(hit);
                    }
                    if (hit is CheckBox)
                    {
                        return;
                    }
                }

                // The rectangle starts with zero size at the press point in list coordinates;
                // MouseMove grows it from there.
                startPoint = e.GetPosition(x_listView);
                isDragging = true;
                SelectionRectangle.Visibility = Visibility.Visible;
                Canvas.SetLeft(SelectionRectangle, startPoint.X);
                Canvas.SetTop(SelectionRectangle, startPoint.Y);
                SelectionRectangle.Width = 0;
                SelectionRectangle.Height = 0;

                ListView listView = sender as ListView;
                if (listView != null)
                {
                    // The row under the press is toggled at once, so a Ctrl+click without dragging
                    // flips a single row.
                    object clickedItem = GetClickedItem(listView, e.GetPosition(listView));
                    ViewMd_Config config = clickedItem as ViewMd_Config;
                    if (config != null)
                    {
                        config.IsChecked = !config.IsChecked;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the bound item of the ListViewItem under the point, or null when the point is on
        /// a header, blank space or nothing.
        /// </summary>
        private object GetClickedItem(ListView listView, Point clickPosition)
        {
            HitTestResult hitResult = VisualTreeHelper.HitTest(listView, clickPosition);
            if (hitResult != null)
            {
                ListViewItem listViewItem = FindVisualParent<ListViewItem>(hitResult.VisualHit);
                return listViewItem?.DataContext;
            }
            return null;
        }

        /// <summary>
        /// Starts from the parent, not from the child itself, and returns null after reaching the
        /// root without a match.
        /// </summary>
        private T FindVisualParent<T>(DependencyObject child) where T : DependencyObject
        {
            DependencyObject parent = VisualTreeHelper.GetParent(child);
            if (parent == null)
                return default(T);

            T found = parent as T;
            if (found != null)
                return found;
            return FindVisualParent<T>(parent);
        }

        private void x_listView_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ListView listView = sender as ListView;
            if (listView != null)
            {
                object clickedItem = GetClickedItem(listView, e.GetPosition(listView));
                ViewMd_Config config = clickedItem as ViewMd_Config;
                if (config != null)
                {
                    config.IsChecked = !config.IsChecked;
                }
            }
            // Raised whether or not the double-click landed on a row.
            ExcuteMainFuncEvent.Invoke(2);
        }

        private void MyListView_MouseMove(object sender, MouseEventArgs e)
        {
            if (isDragging && e.LeftButton == MouseButtonState.Pressed)
            {
                Point position = e.GetPosition(x_listView);
                // Normalises the rectangle for any drag direction. Example: start (100,50) and
                // pointer (40,80) give x 40, y 50, width 60, height 30.
                double x = Math.Min(position.X, startPoint.X);
                double y = Math.Min(position.Y, startPoint.Y);
                double width = Math.Abs(position.X - startPoint.X);
                double height = Math.Abs(position.Y - startPoint.Y);

                Canvas.SetLeft(SelectionRectangle, x);
                Canvas.SetTop(SelectionRectangle, y);
                SelectionRectangle.Width = width;
                SelectionRectangle.Height = height;

                SelectItemsWithinRectangle(new Rect(x, y, width, height));
            }
        }

        /// <summary>
        /// Checks and selects each realized row that the rectangle touches; rows are never
        /// unchecked here, so shrinking the rectangle keeps earlier rows checked.
        /// </summary>
        private void SelectItemsWithinRectangle(Rect rectangle)
        {
            foreach (object item in x_listView.Items)
            {
                ListViewItem listViewItem = (ListViewItem)x_listView.ItemContainerGenerator.ContainerFromItem(item);
                if (listViewItem != null)
                {
                    // The descendant bounds give the row's size, and TranslatePoint gives its
                    // offset; together they place the row in the same list coordinates as the
                    // rectangle.
                    Rect bounds = VisualTreeHelper.GetDescendantBounds(listViewItem);
                    Point topLeft = listViewItem.TranslatePoint(new Point(), x_listView);
                    Rect itemRect = new Rect(topLeft, bounds.Size);
                    ViewMd_Config config = (ViewMd_Config)listViewItem.DataContext;
                    if (rectangle.IntersectsWith(itemRect))
                    {
                        config.IsChecked = true;
                        listViewItem.IsSelected = true;
                    }
                }
            }
        }

        private void MyListView_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The drag ends on any left-button release over the list, whether or not Ctrl is still
            // held.
            isDragging = false;
            SelectionRectangle.Visibility = Visibility.Collapsed;
        }
    }
}
