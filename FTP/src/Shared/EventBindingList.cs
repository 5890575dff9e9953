using System;
using System.ComponentModel;

namespace FTP.Shared
{
    /// <summary>
    /// A binding list that can be saved with the BinaryFormatter; its ListChanged handlers are not saved with it.
    /// </summary>
    [Serializable]
    public class EventBindingList<T> : BindingList<T>
    {
    }
}
