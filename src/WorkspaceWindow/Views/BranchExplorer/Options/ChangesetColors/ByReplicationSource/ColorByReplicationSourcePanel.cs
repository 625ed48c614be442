/*
 * Options panel for coloring Branch Explorer changesets by replication source. A header toggle
 * turns the feature on or off, and a scrollable list below holds one
 * BrExReplicationSourceColorPanel row per available source, sorted by repository spec text. Rows
 * are produced by a recycling data template with this panel as their listener, and their color and
 * visibility events are forwarded unchanged to the outer listener. The list's ContainerClearing
 * event disposes row panels as containers are cleared, and Dispose detaches the panel's own
 * handlers.
 */
using System.Linq;

using PlasticGui;

using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Templates;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Media;
using Avalonia.VisualTree;

using Codice.Client.Common;
using Codice.Client.Common.EventTracking;
using Codice.CM.Common;

using AppUiFramework;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;

namespace PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Options.ChangesetColors.ByReplicationSource
{
    internal class ColorByReplicationSourcePanel : DockPanel, BrExReplicationSourceColorPanel.IListener
    {
        /// <summary>
        /// The out parameters let BuildComponents assign the readonly control fields during
        /// construction.
        /// </summary>
        internal ColorByReplicationSourcePanel(
            RepositorySpec repSpec,
            IListener listener,
            ReplicationSourcesColorConfig replicationSourcesColorConfig,
            bool isColorByReplicationSourcesOptionEnabled)
        {
            mRepSpec = repSpec;
            mListener = listener;

            BuildComponents(
                isColorByReplicationSourcesOptionEnabled,
                replicationSourcesColorConfig,
                out mToggleSwitch,
                out mReplicationSourceList);
        }

        /// <summary>
        /// ItemsSource is cleared while the ContainerClearing handler is still attached. Containers
        /// removed by that step therefore pass through ReplicationSourceList_ContainerClearing and
        /// their row panels are disposed. Only then is the handler removed.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(
                mToggleSwitch, ToggleSwitch_Clicked);

            mReplicationSourceList.ItemsSource = null;

            mEventExceptionsCatcher.UnsetContainerClearingEvent(
                mReplicationSourceList, ReplicationSourceList_ContainerClearing);
        }

        void BrExReplicationSourceColorPanel.IListener.OnToggleVisibilityButtonClicked(
            BrExReplicationSourceColor replicationSource)
        {
            mListener.OnReplicationVisibilityChanged(replicationSource);
        }

        void BrExReplicationSourceColorPanel.IListener.OnColorChanged(
            BrExReplicationSourceColor replicationSource, bool popupClosed)
        {
            mListener.OnReplicationSourceColorChanged(replicationSource, popupClosed);
        }

        /// <summary>
        /// IsChecked is compared with true, so a null (indeterminate) state counts as disabled.
        /// Usage is tracked only on enabling, never on disabling.
        /// </summary>
        void ToggleSwitch_Clicked(object sender, RoutedEventArgs e)
        {
            bool isEnabled = mToggleSwitch.IsChecked == true;

            if (isEnabled)
            {
                TrackFeatureUseEvent.For(
                    mRepSpec,
                    "branch explorer changeset color by replication source");
            }

            mListener.OnPreferenceChanged(isEnabled);
        }

        /// <summary>
        /// Containers are ContentPresenters hosting a row panel. The row is found in the visual
        /// tree and disposed, so its color button and toggle subscription are released. Other
        /// container types, or presenters with no row, are ignored.
        /// </summary>
        void ReplicationSourceList_ContainerClearing(object sender, ContainerClearingEventArgs e)
        {
            // To Avoid memory leaks

            if (!(e.Container is ContentPresenter presenter))
                return;

            BrExReplicationSourceColorPanel item =
                presenter.FindDescendantOfType<BrExReplicationSourceColorPanel>();

            item?.Dispose();
        }

        void BuildComponents(
            bool isColorByReplicationSourcesOptionEnabled,
            ReplicationSourcesColorConfig replicationSourcesColorConfig,
            out ToggleSwitch toggleSwitch,
            out ItemsControl replicationSourceList)
        {
            // The header and the scrolling list are passed as separate children with null in
            // between. Both out controls are created here.
            this.AddChildren(
                BuildHeaderPanel(
                    isColorByReplicationSourcesOptionEnabled, out toggleSwitch),
                null,
                BuildContentPanel(
                    replicationSourcesColorConfig, out replicationSourceList));
        }

        Control BuildHeaderPanel(
            bool isColorByReplicationSourcesOptionEnabled,
            out ToggleSwitch toggleSwitch)
        {
            DockPanel headerPanel = new DockPanel();

            toggleSwitch =
                ControlBuilder.ToggleSwitches.CreateToggleSwitch();
            toggleSwitch.Margin = ControlBuilder.Margin.DefaultLeft;
            toggleSwitch.IsChecked = isColorByReplicationSourcesOptionEnabled;

            headerPanel.AddChildren(
                null,
                toggleSwitch,
                null);

            // The click handler is routed through the exceptions catcher so handler errors are
            // handled there. Dispose removes the same handler.
            mEventExceptionsCatcher.SetClickEvent(toggleSwitch, ToggleSwitch_Clicked);

            return headerPanel;
        }

        Control BuildContentPanel(
            ReplicationSourcesColorConfig replicationSourcesColorConfig,
            out ItemsControl replicationSourceList)
        {
            replicationSourceList = new ItemsControl();
            replicationSourceList.Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.BrExOptionsBackground);

            // Passing true enables container recycling, so one row panel may be rebound to
            // different items. The row handles this through its DataContext change handling.
            replicationSourceList.DataTemplates.Add(
                new FuncDataTemplate<BrExReplicationSourceColor>(
                        (_, __) => new BrExReplicationSourceColorPanel(this),
                        true));

            // The ordered sequence is lazy LINQ over the config's list, so the items are
            // enumerated when the control reads them, not here.
            replicationSourceList.ItemsSource =
                replicationSourcesColorConfig.AvailableReplicationSources
                    .OrderBy(r => r.RepSpec.ToString());

            mEventExceptionsCatcher.SetContainerClearingEvent(replicationSourceList, ReplicationSourceList_ContainerClearing);

            // Only the list scrolls. The header stays fixed above it.
            return new ScrollViewer() { Content = replicationSourceList };
        }

        readonly ToggleSwitch mToggleSwitch;
        readonly ItemsControl mReplicationSourceList;

        readonly RepositorySpec mRepSpec;
        readonly IListener mListener;

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new();

        /// <summary>
        /// Receives row changes and the feature on/off preference from this panel.
        /// </summary>
        internal interface IListener
        {
            void OnReplicationSourceColorChanged(BrExReplicationSourceColor replicationSource, bool popupClosed);
            void OnReplicationVisibilityChanged(BrExReplicationSourceColor replicationSource);
            void OnPreferenceChanged(bool isEnabled);
        }
    }
}
