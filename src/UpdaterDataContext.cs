/*
 * Holds the state of an update check for binding. State, WebFile and CheckAtStartUp are stored
 * through BindableBase.SetProperty, and DoWork replaces WebFile with the result of
 * WebContentFacade.CheckForUpdates.
 */
namespace TordeZo.BuildingAcoustics
{
    using System.Threading;
    using System.Threading.Tasks;

    using TordeZo.BuildingAcoustics.Core.Mvvm;

    public class UpdaterDataContext : BindableBase
    {
        private State state;
        private WebFile webFile;
        private bool checkAtStartUp;

        public bool StaticLoadData { get; set; }

        public State State
        {
            get
            {
                return this.state;
            }

            set
            {
                this.SetProperty(ref this.state, value);
            }
        }

        public WebFile WebFile
        {
            get
            {
                return this.webFile;
            }

            set
            {
                this.SetProperty(ref this.webFile, value);
            }
        }

        public bool CheckAtStartUp
        {
            get
            {
                return this.checkAtStartUp;
            }

            set
            {
                this.SetProperty(ref this.checkAtStartUp, value);
            }
        }

        /// <summary>
        /// Starts with State.Checking and a WebFile whose NewVersionAvailable is false, so bindings
        /// have a value before any check finishes.
        /// </summary>
        public UpdaterDataContext()
        {
            this.StaticLoadData = false;
            this.State = State.Checking;
            this.WebFile = new WebFile(false);
            return;
        }

        public async Task DoWork(CancellationTokenSource tokenSource)
        {
            this.WebFile = await WebContentFacade.CheckForUpdates();
            // Cancellation is checked only after the await and the assignment. A cancelled run
            // therefore still replaces WebFile before the OperationCanceledException is thrown.
            tokenSource.Token.ThrowIfCancellationRequested();
            return;
        }
    }
}
