/*
 * Carries the outcome of an update check: either a bare tri-state flag, or a found version with
 * its file name, to which the caller later adds Url and Description.
 */
namespace TordeZo.BuildingAcoustics
{
    using System;

    public class WebFile
    {
        private bool? newVersionAvailable;
        private Version version;
        private string description;
        private string name;
        private string url;

        /// <summary>
        /// WebContentFacade returns true with a newer version, false when none is found, and null
        /// when it caught an exception.
        /// </summary>
        public bool? NewVersionAvailable
        {
            get
            {
                return this.newVersionAvailable;
            }

            private set
            {
                this.newVersionAvailable = value;
            }
        }

        public Version Version
        {
            get
            {
                return this.version;
            }

            private set
            {
                this.version = value;
            }
        }

        public string Description
        {
            get
            {
                return this.description;
            }

            set
            {
                this.description = value;
            }
        }

        public string Name
        {
            get
            {
                return this.name;
            }

            private set
            {
                this.name = value;
            }
        }

        public string Url
        {
            get
            {
                return this.url;
            }

            set
            {
                this.url = value;
            }
        }

        /// <summary>
        /// Leaves Version, Name, Url and Description null. It is used for the no-update and failure
        /// results.
        /// </summary>
        public WebFile(bool? newVersionAvailable)
        {
            this.NewVersionAvailable = newVersionAvailable;
            return;
        }

        /// <summary>
        /// Always sets NewVersionAvailable to true. Version and Name can be set only here, while
        /// Url and Description are left for the caller to fill in.
        /// </summary>
        public WebFile(Version version, string name)
        {
            this.NewVersionAvailable = true;
            this.Version = version;
            this.Name = name;
            return;
        }
    }
}
