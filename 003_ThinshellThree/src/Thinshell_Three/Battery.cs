/*
 * Reads the first battery reported by the WMI Win32_Battery class and exposes its charge, status
 * code, status text, gauge scale and plug-icon flag as bindable properties. The constructor
 * queries once to decide batteryExists. StartBattery then runs a 30-second DispatcherTimer, but
 * only on machines where a battery was found. Each tick re-queries, refreshes the status text and,
 * while discharging, opens a BatteryWarning window when the charge reads 15, 10 or 5 percent.
 * Query and parse failures are caught and ignored.
 */
using System;
using System.ComponentModel;
using System.Management;
using System.Windows.Threading;

namespace Thinshell_Three
{
    public class Battery : INotifyPropertyChanged
    {
        private string _batteryLevel = "";
        private ushort _batteryStatus = 0;
        private string _batteryStatusUI = "...";
        private double _batteryScaleY = 0;

        private bool _batteryUIVisible = false;
        private bool _batteryPlugVisible = false;

        private bool _batteryExists = false;

        /// <summary>
        /// Created in both constructors but started only through StartBattery. DispatcherTimer
        /// raises Tick on the creating thread's dispatcher, which lets the handler open a window.
        /// </summary>
        DispatcherTimer dtBatteryTimeout;
        /// <summary>
        /// Last level that produced a warning, so each threshold warns only once; 0 means no
        /// warning has been shown since the last charge.
        /// </summary>
        int lastBatteryLevel = 0;

        //public
        public string batteryLevel { get { return _batteryLevel; } set { _batteryLevel =  value; NotifyPropertyChanged("batteryLevel"); } }
        public ushort batteryStatus { get { return _batteryStatus; } set { _batteryStatus =  value; NotifyPropertyChanged("batteryStatus"); } }
        public string batteryStatusUI { get { return _batteryStatusUI; } set { _batteryStatusUI =  value; NotifyPropertyChanged("batteryStatusUI"); } }
        public double batteryScaleY { get { return _batteryScaleY; } set { _batteryScaleY = value; NotifyPropertyChanged("batteryScaleY"); } }
        public bool batteryUIVisible { get { return _batteryUIVisible; } set { _batteryUIVisible =  value; NotifyPropertyChanged("batteryUIVisible"); } }
        public bool batteryPlugVisible { get { return _batteryPlugVisible; } set { _batteryPlugVisible =  value; NotifyPropertyChanged("batteryPlugVisible"); } }
        public bool batteryExists { get { return _batteryExists; } set { _batteryExists =  value; NotifyPropertyChanged("batteryExists"); } }

        public Battery()
        {
            _batteryLevel = "0";
            _batteryStatus = 0;
            _batteryStatusUI = "...";
            _batteryUIVisible = false;
            _batteryPlugVisible = false;
            // Goes through the setter, and the query itself fills batteryLevel, batteryScaleY and
            // batteryStatus before the timer exists.
            batteryExists = GetBatteryInfo();

            dtBatteryTimeout = new DispatcherTimer();
            // The battery is polled every 30 s.
            dtBatteryTimeout.Interval = new TimeSpan(TimeSpan.TicksPerSecond * 30);
            dtBatteryTimeout.Tick +=new EventHandler(BatteryTimeout_Tick);
        }
        /// <summary>
        /// bLevel and bStatus only seed the fields; GetBatteryInfo overwrites them whenever a
        /// battery is found.
        /// </summary>
        public Battery(string bLevel, bool bCharging, ushort bStatus)
        {
            _batteryLevel = bLevel;
            _batteryStatus = bStatus;
            _batteryStatusUI = "...";
            _batteryUIVisible = false;
            _batteryPlugVisible = false;
            batteryExists = GetBatteryInfo();

            dtBatteryTimeout = new DispatcherTimer();
            dtBatteryTimeout.Interval = new TimeSpan(TimeSpan.TicksPerSecond * 30);
            dtBatteryTimeout.Tick +=new EventHandler(BatteryTimeout_Tick);
        }
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public void StartBattery()
        {
            // Skipped when no battery was found at construction, so machines without one never
            // poll. Repeated calls are harmless because IsEnabled is checked first.
            if(!dtBatteryTimeout.IsEnabled && batteryExists)
            {
                dtBatteryTimeout.Start();
            }
        }
        public void EndBattery()
        {
            if(dtBatteryTimeout.IsEnabled && batteryExists)
            {
                dtBatteryTimeout.Stop();
            }
        }

        void BatteryTimeout_Tick(object sender, EventArgs e)
        {
            GetBatteryInfo();
            SetBatteryStatusUI();

            // The warning logic runs only when a query succeeds; otherwise lastBatteryLevel keeps
            // its value.
            if(GetBatteryInfo())
            {
                //charging or plugged in
                if(_batteryStatus == 6 || _batteryStatus == 2)
                {
                    // Resetting to 0 lets the 15, 10 and 5 warnings fire again on the next
                    // discharge.
                    lastBatteryLevel = 0;
                }
                else
                {
                    try
                    {
                        int deplevel = int.Parse(_batteryLevel);
                        // Thresholds must match exactly, so readings of 16 then 14 never warn at
                        // 15. Example: successive readings 15, 15, 14, 10 warn at the first 15 and
                        // at 10 only.
                        if(deplevel == 15 || deplevel == 10 || deplevel == 5)
                        {
                            if( deplevel != lastBatteryLevel)
                            {
                                lastBatteryLevel = deplevel;
                                try
                                {
                                    // Errors creating or showing the window are swallowed so they
                                    // don't escape the tick handler.
                                    BatteryWarning b = new BatteryWarning();
                                    b.SetBatteryLevel(deplevel.ToString());
                                    b.Show();
                                }
                                catch {;}
                            }
                        }
                    }
                    catch { ;}
                }
            }
        }

        /// <summary>
        /// Queries the local root\cimv2 namespace and reads only the first battery, because of the
        /// break after one object. Returns true once a battery object has been read. No battery, a
        /// null EstimatedChargeRemaining (its ToString throws) or any WMI error gives false.
        /// </summary>
        bool GetBatteryInfo()
        {
            bool battExists = false;
            try
            {
                using (ManagementObjectSearcher objOSDetails = new ManagementObjectSearcher(@"\\.\ROOT\cimv2",
                    "SELECT * FROM Win32_Battery"))
                {
                    if (objOSDetails != null)
                    {
                        using (ManagementObjectCollection moc = objOSDetails.Get())
                        {
                            if (moc != null)
                            {
                                if (moc.Count > 0)
                                {
                                    foreach (ManagementObject objMgmt in moc)
                                    {
                                        batteryLevel = objMgmt["EstimatedChargeRemaining"].ToString();
                                        try
                                        {
                                            // Gauge scale from 0 to 1; for example, a charge of 73
                                            // gives 0.73. Non-numeric text leaves the previous
                                            // scale in place.
                                            batteryScaleY = int.Parse(_batteryLevel) / 100.0;
                                        }
                                        catch { ;}
                                        try
                                        {
                                            // The status text is re-rendered right away so it uses
                                            // the new level and status together.
                                            batteryStatus = Convert.ToUInt16(objMgmt["BatteryStatus"]);
                                            SetBatteryStatusUI();
                                        }
                                        catch { ;}
                                        battExists = true;

                                        break;

                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                ;

            }
            return battExists;
        }

        void SetBatteryStatusUI()
        {
            try
            {
                // Only status 2 shows the plug icon, and any code other than 6, 3 or 2 falls
                // through to the discharging text. A formatting error is caught below and leaves
                // the previous text.
                if (_batteryStatus == 6) //charging
                {
                    batteryStatusUI = String.Format(Properties.Resources.BatteryStatus_charging, _batteryLevel);
                    batteryPlugVisible = false;
                }
                else if (_batteryStatus == 3) //fully charged
                {
                    batteryStatusUI = String.Format(Properties.Resources.BatteryStatus_fullcharge, _batteryLevel);
                    batteryPlugVisible = false;
                }
                else if (_batteryStatus == 2) //plugged in
                {
                    batteryStatusUI = String.Format(Properties.Resources.BatteryStatus_acplugged, _batteryLevel);
                    batteryPlugVisible = true;
                }
                else //discharging
                {
                    batteryStatusUI = String.Format(Properties.Resources.BatteryStatus_discharging, _batteryLevel);
                    batteryPlugVisible = false;
                }
            }
            catch { ;}
        }
    }
}
