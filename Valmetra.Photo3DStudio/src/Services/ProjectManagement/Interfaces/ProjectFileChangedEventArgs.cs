/*
 * Event data naming a file inside a project, given by the project's location and the file name.
 */
using System;

namespace Valmetra.Photo3DStudio.Services.ProjectManagement.Interfaces
{
    public class ProjectFileChangedEventArgs : EventArgs
    {
        public ProjectFileChangedEventArgs(string projectLocation, string fileName)
        {
            ProjectLocation = projectLocation;
            FileName = fileName;
        }

        public string ProjectLocation { get; }

        public string FileName { get; }

        /// <summary>
        /// Joins the two parts with a forward slash. For example, location abc and file Project.xml
        /// give abc/Project.xml.
        /// </summary>
        public override string ToString()
        {
            return $"{ProjectLocation}/{FileName}";
        }
    }
}
