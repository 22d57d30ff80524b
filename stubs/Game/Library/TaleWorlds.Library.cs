// Stand-in for the game host: only what this project calls.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;

namespace TaleWorlds.Library
{
    // Marks a view-model property that a screen prefab can bind to.
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Method)]
    public class DataSourcePropertyAttribute : Attribute
    {
    }

    // Screen data: raises PropertyChanged so a reader of the screen sees new values.
    public class ViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void RefreshValues()
        {
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void OnPropertyChangedWithValue<T>(T value, [CallerMemberName] string propertyName = null)
        {
            OnPropertyChanged(propertyName);
        }
    }

    // The folder that holds Modules/: set by the host, or found upward from the current directory.
    public static class BasePath
    {
        private static string _name;

        public static string Name
        {
            get
            {
                if (_name == null)
                {
                    _name = FindRoot();
                }
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        private static string FindRoot()
        {
            for (DirectoryInfo dir = new DirectoryInfo(Directory.GetCurrentDirectory()); dir != null; dir = dir.Parent)
            {
                if (Directory.Exists(Path.Combine(dir.FullName, "Modules")))
                {
                    return dir.FullName;
                }
            }
            return Directory.GetCurrentDirectory();
        }
    }

    public enum InputUsageMask
    {
        All
    }

    public class MBList<T> : List<T>
    {
    }
}
