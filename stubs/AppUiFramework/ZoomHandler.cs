// Stands in for the UI framework's zoom: commands that scale the content of the main windows.
using System;
using System.Linq;
using System.Windows.Input;

namespace AppUiFramework
{
    public static class ZoomHandler
    {
        public static ICommand ZoomResetCommand { get; } = new ZoomCommand(() => SetZoom(1.0));
        public static ICommand ZoomInCommand { get; } = new ZoomCommand(() => SetZoom(mZoom + STEP));
        public static ICommand ZoomOutCommand { get; } = new ZoomCommand(() => SetZoom(mZoom - STEP));

        internal static double Zoom { get { return mZoom; } }

        static void SetZoom(double zoom)
        {
            double newZoom = Math.Round(Math.Clamp(zoom, MIN_ZOOM, MAX_ZOOM), 2);

            if (newZoom == mZoom)
                return;

            double oldZoom = mZoom;
            mZoom = newZoom;

            foreach (PlasticWindowBase window in PlasticWindowBase.OpenWindows.ToList())
                window.ApplyZoom(oldZoom, newZoom);
        }

        class ZoomCommand : ICommand
        {
            internal ZoomCommand(Action action)
            {
                mAction = action;
            }

            public event EventHandler CanExecuteChanged { add { } remove { } }

            public bool CanExecute(object parameter)
            {
                return true;
            }

            public void Execute(object parameter)
            {
                mAction();
            }

            readonly Action mAction;
        }

        static double mZoom = 1.0;

        const double STEP = 0.1;
        const double MIN_ZOOM = 0.5;
        const double MAX_ZOOM = 2.0;
    }
}
