/*
 * Code-behind for a MahApps Metro window. It holds string dependency properties for four chart
 * heights and a colour theme, combo-box collections with their selected items, and data classes
 * for station weather, inflow and box-plot rows. call_weather_forecast_neo requests a 7-day hourly
 * temperature, humidity and precipitation forecast from Open-Meteo for one coordinate and
 * deserializes it into a RootObject tagged with a station name. RootObject.Concatenate then trims
 * that forecast at a cut-off time and puts the past series' hours that fall before the forecast's
 * current time in front of it.
 */
using System;
using System.Net;
using System.Text;
using System.Windows;
using System.Linq;
using Newtonsoft.Json;
using System.ComponentModel;
using System.IO;
using System.Globalization;
using ScottPlot;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.Linq.Expressions;

namespace InflowForecast
{
    public partial class MainWindow : MahApps.Metro.Controls.MetroWindow
    {
        /// <summary>
        /// Static, so one flag is shared by every MainWindow instance and by any other code in the
        /// process; it starts false.
        /// </summary>
        public static bool Admin = false;

        /// <summary>
        /// Each registration is typed string, so bound values arrive as text. The registered names,
        /// not the field names, are what XAML bindings refer to.
        /// </summary>
        public static readonly DependencyProperty oxyForecastHeightProperty = DependencyProperty.Register("oxyForecastHeight", typeof(string), typeof(MainWindow));
        public static readonly DependencyProperty oxyForecastHeightProperty2 = DependencyProperty.Register("oxyForecastHeight2", typeof(string), typeof(MainWindow));
        public static readonly DependencyProperty oxyForecastHeightProperty3 = DependencyProperty.Register("oxyForecastHeight3", typeof(string), typeof(MainWindow));
        public static readonly DependencyProperty oxyForecastHeightProperty4 = DependencyProperty.Register("oxyForecastHeight4", typeof(string), typeof(MainWindow));
        public static readonly DependencyProperty ColorThemeProperty = DependencyProperty.Register("ColorTheme", typeof(string), typeof(MainWindow));

        public MainWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// WPF bindings read and write the dependency property directly, not through this wrapper,
        /// so logic added to the getter or setter will not run for bound updates.
        /// </summary>
        public string oxyForecastHeight
        {
            get { return (string)GetValue(oxyForecastHeightProperty); }
            set { SetValue(oxyForecastHeightProperty, value); }
        }

        public string oxyForecastHeight2
        {
            get { return (string)GetValue(oxyForecastHeightProperty2); }
            set { SetValue(oxyForecastHeightProperty2, value); }
        }

        public string oxyForecastHeight3
        {
            get { return (string)GetValue(oxyForecastHeightProperty3); }
            set { SetValue(oxyForecastHeightProperty3, value); }
        }

        public string oxyForecastHeight4
        {
            get { return (string)GetValue(oxyForecastHeightProperty4); }
            set { SetValue(oxyForecastHeightProperty4, value); }
        }

        public string ColorTheme
        {
            get { return (string)GetValue(ColorThemeProperty); }
            set { SetValue(ColorThemeProperty, value); }
        }

        /// <summary>
        /// These are plain auto-properties with no change notification. Items added to an existing
        /// collection reach bound controls, but assigning a new collection after binding does not.
        /// </summary>
        public ObservableCollection<ComboBoxItem> cbKoman1D { get; set; }
        public ComboBoxItem SelectedcbItemKoman1D { get; set; }

        public ObservableCollection<ComboBoxItem> cbKoman3D { get; set; }
        public ComboBoxItem SelectedcbItemKoman3D { get; set; }

        public ObservableCollection<ComboBoxItem> cbKoman6D { get; set; }
        public ComboBoxItem SelectedcbItemKoman6D { get; set; }

        public ObservableCollection<ComboBoxItem> cbKoman14D { get; set; }
        public ComboBoxItem SelectedcbItemKoman14D { get; set; }

        public ObservableCollection<ComboBoxItem> cbFierze1D { get; set; }
        public ComboBoxItem SelectedcbItemFierze1D { get; set; }

        public ObservableCollection<ComboBoxItem> cbFierze3D { get; set; }
        public ComboBoxItem SelectedcbItemFierze3D { get; set; }

        public ObservableCollection<ComboBoxItem> cbFierze6D { get; set; }
        public ComboBoxItem SelectedcbItemFierze6D { get; set; }

        public ObservableCollection<ComboBoxItem> cbFierze14D { get; set; }
        public ComboBoxItem SelectedcbItemFierze14D { get; set; }

        public ObservableCollection<ComboBoxItem> cbVauDejes1D { get; set; }
        public ComboBoxItem SelectedcbItemVauDejes1D { get; set; }

        public ObservableCollection<ComboBoxItem> cbVauDejes3D { get; set; }
        public ComboBoxItem SelectedcbItemVauDejes3D { get; set; }

        public ObservableCollection<ComboBoxItem> cbVauDejes6D { get; set; }
        public ComboBoxItem SelectedcbItemVauDejes6D { get; set; }

        public ObservableCollection<ComboBoxItem> cbVauDejes14D { get; set; }
        public ComboBoxItem SelectedcbItemVauDejes14D { get; set; }

        public ObservableCollection<ComboBoxItem> cbDays { get; set; }
        public ComboBoxItem SelectedDays { get; set; }

        public ObservableCollection<ComboBoxItem> cbResolution { get; set; }
        public ComboBoxItem SelectedRes { get; set; }

        public ObservableCollection<ComboBoxItem> cbTheme { get; set; }
        public ComboBoxItem SelectedTheme { get; set; }

        public ObservableCollection<ComboBoxItem> cbApis { get; set; }
        public ComboBoxItem SelectedApis { get; set; }

        /// <summary>
        /// Environment.Exit(0) runs after the Closing event has been raised, whatever a handler set
        /// in e.Cancel. It ends the whole process, including other windows and foreground threads.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            Environment.Exit(0);
        }

        public class Item
        {
            public string Label { get; set; }
        }

        public DateTime ParseRequestDate(string dt)
        {
            // The text must match exactly: two-digit day, two-digit month, four-digit year,
            // 24-hour time and a literal UTC suffix. Anything else throws FormatException.
            // AssumeUniversal reads the value as UTC and, without AdjustToUniversal, returns it
            // converted to local time.
            return DateTime.ParseExact(dt, "dd/MM/yyyy HH:mm:ss 'UTC'", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal);
        }

        /// <summary>
        /// A flat row for one timestamp: rain, humidity and temperature per station, followed by
        /// three inflow values.
        /// </summary>
        public class DataPython
        {
            public DateTime Date { get; set; }
            public double VauDejes_rain { get; set; }
            public double Kukes_rain { get; set; }
            public double Okshtun_rain { get; set; }
            public double Koman_rain { get; set; }
            public double Dragobi_rain { get; set; }
            public double Fierze_rain { get; set; }
            public double Theth_rain { get; set; }
            public double Peshkopi_rain { get; set; }
            public double Zogaj_rain { get; set; }
            public double Puke_rain { get; set; }
            public double VauDejes_humi { get; set; }
            public double Kukes_humi { get; set; }
            public double Okshtun_humi { get; set; }
            public double Koman_humi { get; set; }
            public double Dragobi_humi { get; set; }
            public double Fierze_humi { get; set; }
            public double Theth_humi { get; set; }
            public double Peshkopi_humi { get; set; }
            public double Zogaj_humi { get; set; }
            public double Puke_humi { get; set; }
            public double VauDejes_temp { get; set; }
            public double Kukes_temp { get; set; }
            public double Okshtun_temp { get; set; }
            public double Koman_temp { get; set; }
            public double Dragobi_temp { get; set; }
            public double Fierze_temp { get; set; }
            public double Theth_temp { get; set; }
            public double Peshkopi_temp { get; set; }
            public double Zogaj_temp { get; set; }
            public double Puke_temp { get; set; }
            public double Inflows { get; set; }
            public double InflowsTributary { get; set; }
            public double InflowsTributary2 { get; set; }
        }

        /// <summary>
        /// One month label with three numbered sets of box-plot statistics (whiskers, quartiles,
        /// median, mean).
        /// </summary>
        public class Candles
        {
            public string Month { get; set; }
            public double Upper_whisker1 { get; set; }
            public double Lower_whisker1 { get; set; }
            public double FirstQuartil1 { get; set; }
            public double ThirdQuartil1 { get; set; }
            public double Median1 { get; set; }
            public double Mean1 { get; set; }
            public double Upper_whisker2 { get; set; }
            public double Lower_whisker2 { get; set; }
            public double FirstQuartil2 { get; set; }
            public double ThirdQuartil2 { get; set; }
            public double Median2 { get; set; }
            public double Mean2 { get; set; }
            public double Upper_whisker3 { get; set; }
            public double Lower_whisker3 { get; set; }
            public double FirstQuartil3 { get; set; }
            public double ThirdQuartil3 { get; set; }
            public double Median3 { get; set; }
            public double Mean3 { get; set; }
        }

        public class Inflow
        {
            public DateTime Date { get; set; }
            public double VauDejes { get; set; }
            public double Koman { get; set; }
            public double Fierze { get; set; }
        }

        public class Temperature
        {
            public DateTime Date { get; set; }
            public double VauDejes { get; set; }
            public double Kukes { get; set; }
            public double Okshtun { get; set; }
            public double Koman { get; set; }
            public double Dragobi { get; set; }
            public double Fierze { get; set; }
            public double Lin { get; set; }
            public double Theth { get; set; }
            public double Peshkopi { get; set; }
            public double Zogaj { get; set; }
            public double Puke { get; set; }
            public double Shishtavec { get; set; }
        }

        //FUNCTION TO CALL WEATHER API
        public static RootObject call_weather_forecast_neo(double loc_N, double loc_E, string path_temp, string path_humi, string path_rain, string name, DateTime now)
        {
            RootObject forecast;
            // InvariantCulture forces a dot as the decimal separator. Under a comma-decimal
            // culture, 41.5 would otherwise become "41,5" and corrupt the query string.
            StringBuilder sbUrl = new StringBuilder(1024);
            sbUrl.Append("https://api.open-meteo.com/v1/forecast?latitude=");
            sbUrl.Append(loc_N.ToString(CultureInfo.InvariantCulture));
            sbUrl.Append("&longitude=");
            sbUrl.Append(loc_E.ToString(CultureInfo.InvariantCulture));
            // Asks for hourly and current temperature, relative humidity and precipitation over 7
            // days. timezone=auto makes the returned times local to the coordinate, not UTC.
            sbUrl.Append("&hourly=temperature_2m,relativehumidity_2m,precipitation&forecast_days=7&current=temperature_2m,relativehumidity_2m,precipitation&timezone=auto");
            var BaseAddress = sbUrl.ToString();
            string output;
            int cnttrials = 0;
            // Repeats the request while the body contains the substring "error", with no pause,
            // for at most 20 requests. After the 20th, the last body is deserialized whatever it
            // holds.
            do
            {
                var webRequest = WebRequest.Create(BaseAddress);

                // WebRequest throws WebException on a non-success HTTP status, so such failures
                // leave the method as exceptions instead of being retried by this loop.
                using (var response = webRequest.GetResponse())
                using (var content = response.GetResponseStream())
                using (var reader = new StreamReader(content))
                {
                    output = reader.ReadToEnd();
                }
                cnttrials++;
            }
            while (output.Contains("error") && cnttrials < 20);

            forecast = JsonConvert.DeserializeObject<RootObject>(output);
            // StationName is not part of the JSON, so it is set after deserialization to let
            // callers tell the per-station results apart.
            forecast.StationName = name;
            return forecast;
        }

        //CLASS OF RESOLUTION
        public class hourly
        {
            public List<DateTime> time { get; set; }
            public List<double> temperature_2m { get; set; }
            public List<double> relativehumidity_2m { get; set; }
            public List<double> precipitation { get; set; }
        }

        public class current_units
        {
            public string time { get; set; }
            public string interval { get; set; }
            public string temperature_2m { get; set; }
            public string relativehumidity_2m { get; set; }
            public string precipitation { get; set; }
        }

        /// <summary>
        /// The single current observation. Its time is what Concatenate uses as the split point
        /// between past and forecast data.
        /// </summary>
        public class current
        {
            public DateTime time { get; set; }
            public int interval { get; set; }
            public int relativehumidity_2m { get; set; }
            public double temperature_2m { get; set; }
            public double precipitation { get; set; }
        }

        public class valid
        {
            /// <summary>
            /// The @ escape lets the C# keyword params serve as a property name, so it maps to a
            /// JSON key named params.
            /// </summary>
            public List<unit> @params { get; set; }
            public string validity { get; set; }
        }

        public class unit
        {
            public string value { get; set; }
            public int wmoCode { get; set; }
        }

        public class data
        {
            public string runTime { get; set; }
            public List<unit> units { get; set; }
            public List<valid> validities { get; set; }
        }

        //CLASS MAIN
        public class RootObject
        {
            public string StationName { get; set; }
            public double latitude { get; set; }
            public double longitude { get; set; }
            public double generationtime_ms { get; set; }
            public int utc_offset_seconds { get; set; }
            public string timezone { get; set; }
            public string timezone_abbreviation { get; set; }
            public current_units current_units { get; set; }
            public current current { get; set; }
            public hourly hourly { get; set; }

            public void SetObject(string st_name)
            {
                StationName = st_name;
            }

            /// <summary>
            /// Mutates this forecast in place. past must have its hourly lists filled, and this
            /// object needs both current and hourly set, or a NullReferenceException follows.
            /// </summary>
            public void Concatenate(RootObject past, DateTime bound, int type)
            {
                // The loop scans all of past without breaking, so ind ends as the last index whose
                // time is earlier than current.time. If none is earlier, ind stays 0 and nothing
                // is prepended.
                int ind = 0;
                for(int i=0; i<past.hourly.time.Count; i++)
                {
                   if (DateTime.Compare(past.hourly.time[i], current.time)<0)
                    {
                        ind = i;
                    }                    
                }
                // Counting the times before bound gives the cut position only because the forecast
                // times are ascending. Example: with 168 hourly entries and bound 48 hours after
                // the first, indBound is 48 and 120 entries are removed.
                int indBound = hourly.time.Count(x=>x<bound);
                // Trimming happens before inserting so that indBound still points into the
                // original forecast. Inserting first would shift every index by ind.
                this.hourly.time.RemoveRange(indBound, hourly.time.Count - indBound);
                // GetRange(0, ind) copies entries 0 to ind-1. Example: past hours 00:00 to 05:00
                // with current.time 03:30 gives ind 3, so 00:00, 01:00 and 02:00 are prepended.
                // past must hold at least ind entries in each list, or ArgumentException is
                // thrown.
                this.hourly.time.InsertRange(0, past.hourly.time.GetRange(0, ind));
                this.hourly.temperature_2m.RemoveRange(indBound, hourly.temperature_2m.Count - indBound);
                this.hourly.temperature_2m.InsertRange(0, past.hourly.temperature_2m.GetRange(0, ind));
                // Humidity is trimmed and extended only when type is 1. For any other type, that
                // list keeps its original length and is no longer index-aligned with time.
                if (type == 1)
                {
                    this.hourly.relativehumidity_2m.RemoveRange(indBound, hourly.relativehumidity_2m.Count - indBound);
                    this.hourly.relativehumidity_2m.InsertRange(0, past.hourly.relativehumidity_2m.GetRange(0, ind));
                }
                // Precipitation is always processed, like time and temperature, so these three
                // lists stay aligned for every type.
                this.hourly.precipitation.RemoveRange(indBound, hourly.precipitation.Count - indBound);
                this.hourly.precipitation.InsertRange(0, past.hourly.precipitation.GetRange(0, ind));
            }
        }
    }
}
