using System;
using BrileRix.Awpx;
using BrileRix.Awpx.Framework.Controller;
using BrileRix.Framework;
using BrileRix.Framework.IO;
using BrileRix.Framework.Lang;
using BrileRix.Awpx.Framing;
using BrileRix.Awpx.Page;
using BrileRix.Products.Deved.Model;
using BrileRix.Products.Deved.Ui.Common;
using BrileRix.Products.Deved.Ui.Error;
using BrileRix.Products.Deved.Ui.Model;
using BrileRix.Products.Deved.Ui.Util;
using BrileRix.Products.Deved.Ui.Ws;
using BrileRix.Products.Deved.Ui.Module;

namespace BrileRix.Products.Deved.Ui.Framing
{
    /// <summary> This <a href="{@docRoot}/BrileRix/Awpx/Page/AwpxPageHandler.html">AwpxPageHandler</a>
    ///    Class is responsible for handling the logic necessary to manage the Selector (left hand frame) which allows
    ///    users to select a target (i.e. web service or operation) on which to operate (i.e. an operation to monitor).  It
    ///    also manages changing out the host <see cref="Framing.ExhibitPageHandler" /> objects to display webservices or operations.
    /// </summary>
    [Serializable]
    public class MainPageHandler : AwpxMainPageHandler
    {
        public new const String SelectorFrame = "SelectorFrame";

        /// <summary>Serialization disk location relative to tempdir</summary>
        private new const String SERIALIZER_SUBDIR = "/model/";

        /// <summary>model file</summary>
        private new const String SERIALIZER_FILENAME = "BrileRixExpressModel.ser";

        /// <summary>should the expresspage render in "tool" mode?</summary>
        private bool ToolMode = false;

        /// <summary>should the expresspage show the help immediately?</summary>
        private String ShowHelpImmediately = "";

	/// <summary> if set, then a KomSerializer will be used to marshall the model to disk, and
	/// subsequent reads of that serialized model will be used during the KomContainer init part.
        /// </summary>
        private static KomSerializer KomSerializer = null;

        /// <summary> set this to false to disable serializer for this session/process</summary>
        private static bool UseSerialization = true;

        public MainPageHandler()
            : base()
        {
            Title = "window.title";
        }

        /// <summary>Override to only call Super.init() if the model has been initialized</summary>
        public override void Init()
        {
            // The model is initialised first; base initialisation is skipped while creation is
            // scheduled or running, because it depends on the model.
            InitModel();
            if(!ModelLoader.IsCreationInProgress() && !ModelLoader.IsCreationScheduled())
            {
                base.Init();
            }
        }

        /// <summary> Initialize the data model of the entire application.</summary>
        private void InitModel()
        {
            // Locking on this instance serialises InitModel for a single handler only; the static
            // serializer fields are not protected across instances.
            lock (this)
            {
                if (KomContainerFactory.GetContainer() == null)
                {
                    // The serializer is configured at most once per process: if the temp model
                    // directory is missing, UseSerialization turns false and the disk cache is not
                    // tried again.
                    if (UseSerialization && KomSerializer == null)
                    {
                        String dirName = GetModule().GetRequestDriverContext().GetTempDir() + SERIALIZER_SUBDIR;
                        JFile subdir = new JFile(dirName);
                        if (subdir.IsDirectory())
                        {
                            String filePath = dirName + SERIALIZER_FILENAME;
                            DevedLogger.GetLogger().Info("Using serialization file " + filePath);
                            KomSerializer = KomSerializer.GetSerializer(filePath);
                            KomContainerFactory.SetSerializer(KomSerializer);
                        }
                        else
                        {
                            UseSerialization = false;
                        }
                    }
                    // A debug container switch in the request selects the simple model file, but
                    // only when no model creation is already scheduled or running.
                    if (TestDebugContainer() && !ModelLoader.IsCreationScheduled() && !ModelLoader.IsCreationInProgress())
                    {
                        DevedModule.SetSimpleContainerModelFile();
                    }
                    // On the first request, creation is only marked as scheduled, so OnEnter can
                    // forward to the wait page; the next request finds it scheduled and starts the
                    // load.
                    if (ModelLoader.IsCreationScheduled())
                    {
                        ModelLoader.Load(this);
                    }
                    else
                    {
                        ModelLoader.SetCreationScheduled(true);
                    }
                }
            }
        }

        private Boolean TestDebugContainer()
        {
            String mode = GetRequestContext().GetRawParameter("debugContainer");
            if (mode == null)
            {
                return false;
            } else {
                // The container is reset before the flag changes, so the next initialisation
                // builds the container of the selected kind; the parameter is then removed from
                // navigation state so it applies once.
                KomContainerFactory.ResetContainer();
                KomContainerFactory.DEBUG_USE_SIMPLE_CONTAINER = JBoolean.ValueOf(mode).BooleanValue();
                RemoveNavigationStateAttribute("debugContainer");
                return KomContainerFactory.DEBUG_USE_SIMPLE_CONTAINER;
            }
        }

        public virtual void SetToolMode(bool setTo)
        {
            ToolMode = setTo;
        }

        public virtual bool IsToolMode()
        {
            return ToolMode;
        }

        public override void SetTitle(String str)
        {
            // The localised window title is always the prefix, so repeated calls do not build up
            // text.
            Title = GetTextOrKey("window.title") + " " + str;
        }

        /// <summary> Called by the <see cref="BrileRix.Awpx.Page.BasePageHandler" /> to handle <c>pCommand</c>
        /// processing -- namely adding of the selector and exhibit frames
        /// </summary>
        public override AwpxFramingNavigator OnCommand()
        {
            // No frames are added while the model is not ready; OnEnter forwards to the wait page
            // instead.
            if (ModelLoader.IsCreationScheduled() || ModelLoader.IsCreationInProgress())
            {
                return null;
            }

            FramingNavigator = new FramingNavigator(this);

            /* add Selector pageHandler -- in the form of an IFramed subclass */
            AddChildOfType(SelectorFrame, typeof(SelectorChooserPageHandler));
            if (DevedLogger.IsFinest())
            {
                DevedLogger.GetLogger().Finest("---- MAIN ADDED SELECTOR " + SelectorFrame + " -- IN " + this.GetType().FullName);
            }
            ExceptionTester.SetTestException(this);
            return FramingNavigator;
        }

        /// <summary>
        /// Called when (a) page handler first entered -- during the initial setup and creation
        /// of the full page mappings.
        /// </summary>
        /// <seealso cref="OnEnter()">}.
        /// </seealso>
        /// <returns><see cref="BrileRix.Awpx.Page.AwpxForward" /> to be used. This particular page handler will
        /// intercept the default action and return a forward to a waiting page if the model
        /// is still being initialized.
        /// </returns>
        public override AwpxForward OnEnter()
        {
            // Both the scheduled and in-progress states forward to the wait page; only once the
            // model is built does normal entry go ahead.
            if (ModelLoader.IsCreationScheduled())
            {
                AwpxForward forward = CreateForwardToPageHandler(typeof(WaitContainerCreationPageHandler), false, true);
                return forward;
            }
            else if (ModelLoader.IsCreationInProgress())
            {
                return CreateForwardToPageHandler(typeof(WaitContainerCreationPageHandler), false, true);
            }
            else
            {
                return base.OnEnter();
            }
        }

        public virtual String GetShowHelpImmediately()
        {
            return ShowHelpImmediately;
        }

        public virtual void SetShowHelpImmediately(String showHelpImmediately)
        {
            // Null means the default help page; an empty string is kept and means no help.
            if (showHelpImmediately == null)
            {
                showHelpImmediately = "helpArea_defaultPage";
            }
            ShowHelpImmediately = showHelpImmediately;
        }
    }
}
