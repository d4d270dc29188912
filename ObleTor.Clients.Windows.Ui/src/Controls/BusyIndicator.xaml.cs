/*
 * Shows one of three visual states (hidden, busy or error), chosen either from an ILoadingInfo
 * DataContext or from direct Busy and Done calls. Every path ends in Animate, which passes the
 * enum member's name to VisualStateManager, so the element's visual states must carry exactly
 * those names. The control starts hidden without a transition, and later changes animate the
 * transition.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using NLog;
using ObleTor.Clients.Windows.Ui.Helpers.DragDrop;
using ObleTor.Clients.Windows.Util.Api;

namespace ObleTor.Clients.Windows.Ui.Controls
{
    /// <summary>
    /// Displays a rotating dotted circle and fades out to reveal content.
    /// </summary>
    public partial class BusyIndicator : UserControl, IBusyIndicator
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        public enum AnimationState { HiddenState, BusyState, ErrorState };

        public BusyIndicator()
        {
            InitializeComponent();
            // Jumps straight to the hidden state with no transition, so the control is hidden from
            // its first frame instead of fading out.
            Animate(AnimationState.HiddenState, false);
        }

        /// <summary>
        /// The Loadable Items backing this control.
        /// </summary>
        private ILoadingInfo LoadingInfo
        {
            get
            {
                // A DataContext of any other type yields null, which the change handler treats the
                // same as having no model.
                return (DataContext as ILoadingInfo);
            }
        }

        /// <summary>
        /// Update state control animation when DataContext property changes.
        /// </summary>
        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The model is read once per DataContext change. The order of checks gives precedence
            // to error, then loading, then hidden, so a model with both an ErrorMessage and
            // IsLoading set shows the error state.
            var model = LoadingInfo;
            if (model == null)
            {
                logger.Debug("BusyIndicator.DataContextChanged(Null)");
                Animate(AnimationState.HiddenState);
                return;
            }

            if (model.ErrorMessage != null)
            {
                logger.Debug("BusyIndicator.DataContextChanged(LoadingInfo.ErrorMessage != null)");
                Animate(AnimationState.ErrorState);
                return;
            }

            if (model.IsLoading)
            {
                logger.Debug("BusyIndicator.DataContextChanged(LoadingInfo.IsLoading)");
                Animate(AnimationState.BusyState);
                return;
            }

            logger.Debug("BusyIndicator.DataContextChanged(LoadingInfo.NotLoading)");
            Animate(AnimationState.HiddenState);
        }

        /// <summary>
        /// Set state control animation.
        /// </summary>
        /// <param name="animation"></param>
        private void Animate(AnimationState animation)
        {
            // The data-context handler and the public Busy and Done methods go through this
            // overload, so those state changes always animate the transition.
            Animate(animation, true);
        }
        private void Animate(AnimationState animation, bool transition)
        {
            // Each case passes the enum member's name as the element state; for example, BusyState
            // becomes "BusyState".
            switch (animation)
            {
                case AnimationState.HiddenState:
                    VisualStateManager.GoToElementState(this, AnimationState.HiddenState.ToString(), transition);
                    break;
                case AnimationState.BusyState:
                    VisualStateManager.GoToElementState(this, AnimationState.BusyState.ToString(), transition);
                    break;
                case AnimationState.ErrorState:
                    VisualStateManager.GoToElementState(this, AnimationState.ErrorState.ToString(), transition);
                    break;
                default:
                    // Reached only by a value outside the three members, such as an integer cast
                    // to AnimationState.
                    throw new ApplicationException("Default case reached in BusyIndicator.Animate()");
            }
        }


        /// <summary>
        /// Ease into the busy state.
        /// </summary>
        public void Busy()
        {
            Animate(AnimationState.BusyState);
        }

        /// <summary>
        /// Ease out of the busy state.
        /// </summary>
        public void Done()
        {
            Animate(AnimationState.HiddenState);
        }
    }
}
