using System;
using System.Management;

namespace TempManage.Engine
{
    /// <summary>
    /// Watches WMI for USB devices being plugged in and removed.
    /// </summary>
    public class USBWatcher
    {
        private ManagementEventWatcher insertWatcher = null;
        private ManagementEventWatcher removeWatcher = null;

        /// <summary>
        /// Starts watching creation and deletion events of Win32_USBControllerDevice, polled by
        /// WMI every <paramref name="withinInterval"/>. Returns false, with nothing left running,
        /// when WMI is not available.
        /// </summary>
        public bool AddUSBEventWatcher(EventArrivedEventHandler usbInsertHandler, EventArrivedEventHandler usbRemoveHandler, TimeSpan withinInterval)
        {
            try
            {
                ManagementScope scope = new ManagementScope("root\\CIMV2");
                scope.Options.EnablePrivileges = true;

                if (usbInsertHandler != null)
                {
                    WqlEventQuery insertQuery = new WqlEventQuery("__InstanceCreationEvent", withinInterval, "TargetInstance ISA 'Win32_USBControllerDevice'");
                    insertWatcher = new ManagementEventWatcher(scope, insertQuery);
                    insertWatcher.EventArrived += usbInsertHandler;
                    insertWatcher.Start();
                }

                if (usbRemoveHandler != null)
                {
                    WqlEventQuery removeQuery = new WqlEventQuery("__InstanceDeletionEvent", withinInterval, "TargetInstance ISA 'Win32_USBControllerDevice'");
                    removeWatcher = new ManagementEventWatcher(scope, removeQuery);
                    removeWatcher.EventArrived += usbRemoveHandler;
                    removeWatcher.Start();
                }

                return true;
            }
            catch (Exception)
            {
                RemoveUSBEventWatcher();
                return false;
            }
        }

        /// <summary>
        /// Stops and releases both watchers.
        /// </summary>
        public void RemoveUSBEventWatcher()
        {
            if (insertWatcher != null)
            {
                try { insertWatcher.Stop(); insertWatcher.Dispose(); } catch (Exception) { }
                insertWatcher = null;
            }

            if (removeWatcher != null)
            {
                try { removeWatcher.Stop(); removeWatcher.Dispose(); } catch (Exception) { }
                removeWatcher = null;
            }
        }
    }
}
