/*
 * Searches a HailTrace integration for storm events around a map point and draws one chosen day's
 * storm shapes. SysalinHailTraceAPI runs the HTTP requests as coroutines and leaves the parsed
 * results in static fields, so a caller must yield on the coroutine before reading WeatherEvent or
 * WeatherData. HailTraceController reads the marker position and the filter inputs, starts those
 * searches and fills the scrolling event list from WeatherEvent. When a row is selected, it passes
 * WeatherData to the weather manager. The plain classes below hold the parsed day, its shapes,
 * their geometry and their metadata.
 */
using Map;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using API;
using UI.Effects;
using Markers;
using UnityEngine.Video;
using Newtonsoft.Json;
using Orientation;

namespace HailTrace
{
    /// <summary>
    /// Static request helpers that keep their latest parsed results in fields shared by every
    /// caller.
    /// </summary>
    public static class SysalinHailTraceAPI
    {
        private static HailData weatherData = new HailData();
        public static HailData WeatherData => weatherData;
        private static SysalinHailTraceEvent weatherEvent = new SysalinHailTraceEvent();
        public static SysalinHailTraceEvent WeatherEvent => weatherEvent; 

        /// <summary>
        /// Path appended to SysalinAPI.BaseUrl; the cmd query parameter selects the operation.
        /// </summary>
        private static string url = "/modules/plugins/integrations/hailtrace/hailtrace_cmd.jsp";

        /// <summary>
        /// Posts the search as a JSON body and, on success, fills WeatherEvent with the page
        /// numbers and one item per result. Failure paths leave the freshly reset WeatherEvent
        /// without parsed results, and most of them also show a notification.
        /// </summary>
        public static IEnumerator GetWeatherEventList(
            float latitude,
            float longitude,
            float search_radius_mi,
            float min_hail_size,
            int page_size,
            int page,
            DateTime start_date,
            DateTime end_date,
            bool include_shapes,
            List<string> weather_types = null)
        {
            // Reset before sending, so a failed request never leaves the previous search's results
            // for the list to show.
            weatherEvent = new SysalinHailTraceEvent();
            var endpoint = SysalinAPI.BaseUrl + url + "?cmd=searchWeatherEvent";
            SimpleJSON.JSONObject requestBody = new SimpleJSON.JSONObject();

            requestBody.Add("latitude", latitude);
            requestBody.Add("longitude", longitude);
            requestBody.Add("search_radius_mi", search_radius_mi);
            requestBody.Add("min_hail_size", min_hail_size);
            requestBody.Add("page_size", page_size);
            requestBody.Add("page", page);
            // Only the calendar date is sent; the time part of each DateTime is dropped.
            requestBody.Add("start_date", start_date.ToString("yyyy-MM-dd"));
            requestBody.Add("end_date", end_date.ToString("yyyy-MM-dd"));
            requestBody.Add("include_shapes", include_shapes);

            // The weather_types key is sent only when a list is given; an empty list still sends
            // an empty array.
            if (weather_types != null)
            {
                SimpleJSON.JSONArray array = new SimpleJSON.JSONArray();
                foreach (var item in weather_types) {
                    array.Add(item);
                }
                requestBody.Add("weather_types", array);
            }


            UnityWebRequest request = new UnityWebRequest(endpoint, "POST");

            request.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(requestBody.ToString()));

            request.downloadHandler = new DownloadHandlerBuffer();

            request.SetRequestHeader("Content-Type", "application/json");

            // Suspends the coroutine until the response arrives. A caller that yields on this
            // method resumes only after the parsing below has finished.
            yield return request.SendWebRequest();

            // Any HTTP status other than 200, including other 2xx codes, is treated as no data.
            if (request.responseCode != 200)
            {
                Debug.LogError(request.error);
                Notification.Instance.ShowMessage("No data found.");
            }
            else
            {
                var jsonResponse = SimpleJSON.JSON.Parse(request.downloadHandler.text);
                // If the parsed node serializes to an empty string, the search ends quietly, with
                // no message.
                if (string.IsNullOrEmpty(jsonResponse.ToString()))
                {
                    yield break;
                }

                // An error body can arrive with HTTP 200. A statusCode of 401 inside it gets its
                // own message, ahead of the general error check below.
                if (jsonResponse.HasKey("error") && jsonResponse.HasKey("statusCode") && jsonResponse["statusCode"] == 401)
                {
                    Notification.Instance.ShowMessage("This coordinate falls outside your HailTrace subscription.");
                    yield break;
                }

                // Other error bodies show the server's message, or the generic text when that
                // message is empty.
                if (jsonResponse.HasKey("error") && jsonResponse.HasKey("message"))
                {
                    if (!string.IsNullOrEmpty(jsonResponse["message"]))
                    {
                        Notification.Instance.ShowMessage(jsonResponse["message"]);
                    }
                    else
                    {
                        Notification.Instance.ShowMessage("No data found.");
                    }
                    yield break;
                }

                weatherEvent.page = jsonResponse["page"].AsInt;
                weatherEvent.page_size = jsonResponse["page_size"].AsInt;
                weatherEvent.results = new List<SysalinHailTraceItem>();

                // Each result becomes one list row; the shapes for a date are fetched separately
                // by SearchWeatherEventByDate.
                SimpleJSON.JSONArray results = jsonResponse["results"].AsArray;

                for (int i = 0; i < results.Count; i++)
                {
                    // DateTime.Parse throws on a date string it cannot read, which stops the
                    // coroutine before the remaining results are added.
                    var item = new SysalinHailTraceItem
                    {
                        date = DateTime.Parse(results[i]["date"]),
                        max_algorithm_hail_size = results[i]["max_algorithm_hail_size"].AsFloat,
                        max_meteorologist_hail_size = results[i]["max_meteorologist_hail_size"].AsFloat,
                        max_meteorologist_wind_speed_mph = results[i]["max_meteorologist_wind_speed_mph"].AsInt,
                        max_meteorologist_tornado_ef_rank = results[i]["max_meteorologist_tornado_ef_rank"].AsInt,
                    };
                    weatherEvent.results.Add(item);
                }
            }
        }

        /// <summary>
        /// Coroutine that replaces WeatherData with one day's storm shapes. On a non-200 response
        /// WeatherData is left empty with null shapes.
        /// </summary>
        public static IEnumerator SearchWeatherEventByDate(DateTime date)
        {
            // The date travels in the query string as yyyy-MM-dd; this endpoint uses GET with no
            // body.
            var endpoint = $"{SysalinAPI.BaseUrl}{url}?date={date:yyyy-MM-dd}&cmd=searchWeatherEventByDate";

            UnityWebRequest request = UnityWebRequest.Get(endpoint);

            yield return request.SendWebRequest();

            if (request.responseCode != 200)
            {
                Debug.LogError(request.error);
                weatherData = new HailData();
            }
            else
            {
                var resultString = SimpleJSON.JSON.Parse(request.downloadHandler.text);

                // Summary fields are copied first; shapes begins as an empty list that the loop
                // below fills in response order.
                weatherData = new HailData
                {
                    date = resultString["date"],
                    max_algorithm_hail_size = resultString["max_algorithm_hail_size"].AsFloat,
                    max_meteorologist_hail_size = resultString["max_meteorologist_hail_size"].AsFloat,
                    max_meteorologist_wind_speed_mph = resultString["max_meteorologist_wind_speed_mph"].AsInt,
                    max_meteorologist_tornado_ef_rank = resultString["max_meteorologist_tornado_ef_rank"].AsInt,
                    shapes = new List<Shape>(),
                };

                var shapes = resultString["shapes"].AsArray;

                // The Meta values rely on SimpleJSON's implicit conversions of a node to int, bool
                // and float.
                foreach (var item in shapes)
                {
                    var shape = new Shape
                    {
                        date = item.Value["date"],
                        weather_type = item.Value["weather_type"],
                        geometry = new Geometry
                        {
                            type = item.Value["geometry"]["type"],
                            coordinates = new List<Coordinates>(),
                        },
                        meta = new Meta
                        {
                            wind_speed_mph = item.Value["meta"]["wind_speed_mph"],
                            isolated = item.Value["meta"]["isolated"],
                            hail_size_inches = item.Value["meta"]["hail_size_inches"],
                            tornado_ef_rank = item.Value["meta"]["tornado_ef_rank"],
                        }
                    };

                    // Only the first array inside coordinates is read; for each point, its first
                    // number becomes x and its second becomes y.
                    foreach (var coord in item.Value["geometry"]["coordinates"][0].AsArray)
                    {
                        shape.geometry.coordinates.Add(new Coordinates(coord.Value[0].AsDouble, coord.Value[1].AsDouble));
                    }

                    weatherData.shapes.Add(shape);
                }
            }
        }
    }
    /// <summary>
    /// Parsed summary of one day plus its shapes; the controller hands it to
    /// WeatherManager.SetHailData.
    /// </summary>
    public class HailData
    {
        public string date { get; set; }

        public float? max_algorithm_hail_size { get; set; }

        public float max_meteorologist_hail_size { get; set; }

        public int max_meteorologist_wind_speed_mph { get; set; }

        public int max_meteorologist_tornado_ef_rank { get; set; }
        public List<Shape> shapes { get; set; }
    }

    public class Shape
    {
        public string date { get; set; }
        public string weather_type { get; set; }
        public Geometry geometry { get; set; }
        public Meta meta { get; set; }
    }

    public class Geometry
    {
        public string type { get; set; }
        public List<Coordinates> coordinates { get; set; }
    }

    /// <summary>
    /// A point stored as x then y, in the order the response lists them.
    /// </summary>
    public class Coordinates
    {
        public double x { get; set; }
        public double y { get; set; }

        public Coordinates(double x, double y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public class Meta
    {
        public int wind_speed_mph { get; set; }
        public float hail_size_inches { get; set; }
        public bool isolated { get; set; }
        public float tornado_ef_rank { get; set; }
    }

    /// <summary>
    /// Drives the HailTrace panel (weather mode, pin mode, the settings inputs and the event list),
    /// all built around one WeatherDataPoint marker.
    /// </summary>
    public class HailTraceController : MonoBehaviour
    {
        /// <summary>
        /// Zoom level that Init and SwitchPinMode both animate the map to.
        /// </summary>
        [SerializeField]
        private int minZoomLevel = 13;
        [SerializeField]
        private int weatherObjectsLimit = 700;

        [SerializeField]
        SuperScrollView.LoopListView2 mLoopListView;
        [SerializeField]
        TMPro.TextMeshProUGUI areasCount;
        [SerializeField]
        TMPro.TextMeshProUGUI locationText;
        [SerializeField]
        WeatherDataPoint weatherDataPoint;
        [SerializeField]
        WeatherManager weatherManager;
        [SerializeField]
        MapMover mapMover;
        [SerializeField]
        AreaInteraction areaInteraction;
        [SerializeField]
        UiShowUpMove showWidget;

        [SerializeField]
        UI.DateInput startDate;
        [SerializeField]
        UI.DateInput endDate;
        [SerializeField]
        GameObject radiusSlider;
        [SerializeField]
        GameObject noEventsFound;
        [SerializeField]
        GameObject hailSizeSlider;
        [SerializeField]
        GameObject loadingCircle;
        [SerializeField]
        GameObject filterLoadingCircle;
        [SerializeField]
        TMPro.TextMeshProUGUI radiusText;
        [SerializeField]
        TMPro.TextMeshProUGUI hailSizeText;
        [SerializeField]
        UiFadeAlpha pinButton;
        [SerializeField]
        UiFadeAlpha hailTraceButton;
        [SerializeField]
        GameObject hailTraceButtonGameObject;

        [SerializeField]
        Toggle meteorologistToggle;
        [SerializeField]
        Toggle algorithmToggle;
        [SerializeField]
        Toggle windSpeedToggle;
        [SerializeField]
        Toggle tornadoToggle;

        [SerializeField]
        Slider radius;

        [SerializeField]
        Slider minHailSize;

        [SerializeField]
        float minHailSizeStep = 0.25f;

        /// <summary>
        /// Each entry's active state is inverted on every weather-mode toggle, so their setup in
        /// the scene decides what is visible in and out of weather mode.
        /// </summary>
        [SerializeField]
        private List<GameObject> objectsToToggle;

        /// <summary>
        /// These flags are static so WeatherDataPoint can read DrawMode without a reference to this
        /// controller; only this class changes them.
        /// </summary>
        private static bool drawMode;
        private static bool _isInWeatherMode = false;
        private static bool _filtersMode = false;

        /// <summary>
        /// Filter switches keyed by weather category. Start fills them, the four toggles update
        /// them, and Filters exposes them.
        /// </summary>
        private static Dictionary<string, bool> filters = new Dictionary<string, bool>();
        public static Dictionary<string, bool> Filters => filters;
            
        public static bool IsInWeatherMode => _isInWeatherMode;

        public static bool DrawMode => drawMode;

        /// <summary>
        /// -1 means no list row is selected. The list factory compares each row's index with this
        /// value to draw the highlight.
        /// </summary>
        private int _selectedHailTraceListItemIndex = -1;
        private int _startDateMonthsDelta = 6;

        /// <summary>
        /// Waits for the API to initialize, then stops early with the button hidden when HailTrace
        /// is disabled, so none of the listeners below are attached in that case.
        /// </summary>
        private IEnumerator Start()
        {
            yield return new WaitUntil(() => SysalinAPI.IsInitialized);

            hailTraceButtonGameObject.SetActive(MapConfig.IsHailTraceEnabled);

            if (!MapConfig.IsHailTraceEnabled)
                yield break;

            filters.Clear();
            filters["METEOROLOGIST_HAIL_SIZE"] = true;
            filters["ALGORITHM_HAIL_SIZE"] = true;
            filters["METEOROLOGIST_WIND_SPEED"] = true;
            filters["METEOROLOGIST_TORNADO"] = true;

            startDate.SetValue(DateTime.Now.AddMonths(-_startDateMonthsDelta));
            endDate.SetValue(DateTime.Now);

            // The list starts with zero rows. Each row built later reads WeatherEvent.results by
            // index, so the row count set in SearchEventForDate must match that list.
            mLoopListView.InitListView(0, (SuperScrollView.LoopListView2 listView, int index) =>
            {
                var item = listView.NewListViewItem(nameof(HailTraceListItem));
                var listItem = item.GetComponent<HailTraceListItem>();
                listItem.SetData(SysalinHailTraceAPI.WeatherEvent.results[index], index);
                listItem.SetSelected(index == _selectedHailTraceListItemIndex);
                listItem.OnSelected(() =>
                {
                    OnListItemSelected(listItem, index);
                });
                listItem.OnRemove(() =>
                {
                    OnListItemRemove(listItem, index);
                });
                return item;
            });

            radius.onValueChanged.AddListener(weatherDataPoint.SetRadius);
            // The label shows the radius converted to a whole number of miles.
            radius.onValueChanged.AddListener((value) =>
            {
                radiusText.text = Tayx.Graphy.Utils.NumString.G_FloatString.ToInt(value).ToString() + " mi";
            });
            // Setting the value fires the listeners only if it changes, so SetRadius is also
            // called directly to size the marker even when the slider already held 3.
            radius.value = 3f;
            weatherDataPoint.SetRadius(radius.value);

            // Snapping runs on every change. 0.75 already falls on the 0.25 step, so it stays 0.75
            // and the label reads 0.75 with an inch mark.
            minHailSize.onValueChanged.AddListener(SnapToStep);
            minHailSize.value = 0.75f;

            meteorologistToggle.onValueChanged.AddListener((value) => OnToggleValueChanged(value, "METEOROLOGIST_HAIL_SIZE"));
            algorithmToggle.onValueChanged.AddListener((value) => OnToggleValueChanged(value, "ALGORITHM_HAIL_SIZE"));
            windSpeedToggle.onValueChanged.AddListener((value) => OnToggleValueChanged(value, "METEOROLOGIST_WIND_SPEED"));
            tornadoToggle.onValueChanged.AddListener((value) => OnToggleValueChanged(value, "METEOROLOGIST_TORNADO"));

            // Subscribed last. From now on, moving the marker refreshes the coordinate label and,
            // in weather mode, reloads the list.
            WeatherDataPoint.onPositionChange += OnWeatherPointPositionChange;
        }

        private void OnDestroy()
        {
            // Removes the static subscription so the event does not keep calling into a destroyed
            // controller.
            WeatherDataPoint.onPositionChange -= OnWeatherPointPositionChange;
        }

        /// <summary>
        /// Stores the toggle in the shared filters and redraws the existing weather objects
        /// synchronously; no new request is made.
        /// </summary>
        private void OnToggleValueChanged(bool value, string key)
        {
            filterLoadingCircle.SetActive(true);

            filters[key] = value;

            weatherManager.UpdateAllWeatherData();
            weatherManager.OnRotation();

            filterLoadingCircle.SetActive(false);
        }

        private void OnWeatherPointPositionChange(WeatherDataPoint weatherDataPoint)
        {
            if (weatherDataPoint == null || !gameObject.activeInHierarchy)
                return;

            var coordinates = weatherDataPoint.GetPosition();

            if (locationText != null)
            {
                // Latitude (y) is printed before longitude (x), both to two decimals.
                locationText.text = $"Coordinates: {coordinates.y:F2}, {coordinates.x:F2}";
            }

            if (_isInWeatherMode)
            {
                LoadData();
            }
        }

        private void OnListItemSelected(HailTraceListItem hailTraceListItem, int index)
        {
            // Stored before the refresh so the rebuilt rows highlight the new selection.
            _selectedHailTraceListItemIndex = index;
            StartCoroutine(SearchByDate(hailTraceListItem));
            mLoopListView.RefreshAllShownItem();
        }

        private void OnListItemRemove(HailTraceListItem hailTraceListItem, int index)
        {
            _selectedHailTraceListItemIndex = -1;
            weatherManager.ReturnAllWeatherDataObjects();
            mLoopListView.RefreshAllShownItem();
        }

        /// <summary>
        /// Clears drawn objects and fetches the shapes for the row's date. If the day has no
        /// shapes, including the null shapes left by a failed request, it shows an error and stops.
        /// Otherwise it hands WeatherData to the weather manager and waits for it, and in portrait
        /// hides the widget afterwards.
        /// </summary>
        IEnumerator SearchByDate(HailTraceListItem hailTraceListItem)
        {
            loadingCircle.SetActive(true);

            weatherManager.ReturnAllWeatherDataObjects();

            var date = hailTraceListItem.GetDate();

            yield return SysalinHailTraceAPI.SearchWeatherEventByDate(date);

            if (SysalinHailTraceAPI.WeatherData?.shapes == null
                || SysalinHailTraceAPI.WeatherData.shapes.Count == 0)
            {
                loadingCircle.SetActive(false);

                Notification.Instance.ShowError("No data found for this date");
                yield break;
            }

            yield return weatherManager.SetHailData(SysalinHailTraceAPI.WeatherData);

            loadingCircle.SetActive(false);

            if (!OrientationManager.IsLandscape)
                showWidget.Hide();
        }

        /// <summary>
        /// Area and pin modes are left first, so only one map interaction is active.
        /// _isInWeatherMode flips after Init, so the marker move inside Init does not trigger a
        /// second LoadData through OnWeatherPointPositionChange.
        /// </summary>
        public void OnHailTraceModeToggle()
        {
            if (AreaInteraction.IsAreaMode)
            {
                areaInteraction.SwitchMode();
            }

            if (drawMode)
            {
                SwitchPinMode();
            }

            if (!_isInWeatherMode)
            {
                Init();
                hailTraceButton.Show();
            }
            else
            {
                hailTraceButton.Hide();
            }

            _isInWeatherMode = !_isInWeatherMode;

            ToggleObjects();
        }

        void ToggleObjects()
        {
            foreach (var gameObject in objectsToToggle)
            {
                gameObject.SetActive(!gameObject.activeSelf);
            }
        }

        /// <summary>
        /// Flips the visibility of the date and slider inputs; calling it twice restores the
        /// original layout.
        /// </summary>
        public void SwitchSettingsMode()
        {
            if (drawMode)
            {
                SwitchPinMode();
            }

            startDate.gameObject.SetActive(!startDate.gameObject.activeSelf);
            endDate.gameObject.SetActive(!endDate.gameObject.activeSelf);

            radiusSlider.SetActive(!radiusSlider.activeSelf);
            hailSizeSlider.SetActive(!hailSizeSlider.activeSelf);
        }

        /// <summary>
        /// The first call opens the settings inputs. The next call, made while they are open, runs
        /// the search with the current values and closes them.
        /// </summary>
        public void ApplyFilters()
        {
            if (_filtersMode)
            {
                LoadData();
            }

            _filtersMode = !_filtersMode;

            SwitchSettingsMode();
        }

        /// <summary>
        /// Uses the marker's y as latitude and x as longitude, plus the dates from the inputs, and
        /// always asks for page 1 with up to 100 events.
        /// </summary>
        void LoadData()
        {
            Vector2 coordinates = weatherDataPoint.GetPosition();
            StartCoroutine(SearchEventForDate(coordinates.y, coordinates.x, radius.value, minHailSize.value, 100, 1, startDate.GetDate(), endDate.GetDate()));
        }

        /// <summary>
        /// Toggles pin mode. If the screen centre is more than 0.1 map units from the marker, the
        /// marker jumps there, the list reloads and pin mode ends at once; otherwise the map zooms
        /// to the marker. Example: a centre of (10.0, 50.0) and a marker at (10.05, 50.05) are
        /// about 0.071 apart, so the marker stays and the map zooms.
        /// </summary>
        public void SwitchPinMode()
        {
            drawMode = !drawMode;

            var coords = OnlineMaps.instance.control.GetCoords(new Vector2(Screen.width, Screen.height) / 2);
            float difference = Vector2.Distance(coords, weatherDataPoint.GetPosition());

            if (drawMode)
            {
                pinButton.Show();
            }
            else
            {
                pinButton.Hide();
            }

            if (difference > 0.1f)
            {
                weatherDataPoint.SetPosition(coords);

                LoadData();
                pinButton.Hide();
                drawMode = false;
                return;
            }

            StartCoroutine(mapMover.ZoomLerp(weatherDataPoint.GetPosition(), minZoomLevel));
        }

        /// <summary>
        /// Centres the marker on the screen's map point and searches the last _startDateMonthsDelta
        /// months, ignoring the date inputs but using the sliders' radius and hail size.
        /// </summary>
        void Init()
        {
            Vector2 coords = OnlineMaps.instance.control.GetCoords(new Vector2(Screen.width, Screen.height) / 2);
            ZoomOut(coords);
            weatherDataPoint.SetPosition(coords);
            locationText.text = $"Coordinates: {coords.y:F2}, {coords.x:F2}";
            var endDate = DateTime.Now;
            var startDate = endDate.AddMonths(-_startDateMonthsDelta);
            StartCoroutine(SearchEventForDate(coords.y, coords.x, radius.value, minHailSize.value, 100, 1, startDate, endDate));
        }

        /// <summary>
        /// Resets the selection, drawn objects and list rows before the request, so nothing from
        /// the previous search stays visible. Shapes are not requested here; they load per date
        /// when a row is selected.
        /// </summary>
        IEnumerator SearchEventForDate(float lat, float lon,
            float radius,
            float minHailSize,
            int page_size,
            int page,
            DateTime startDate,
            DateTime endDate)
        {
            _selectedHailTraceListItemIndex = -1;
            weatherManager.ReturnAllWeatherDataObjects();
            mLoopListView.SetListItemCount(0, true);
            mLoopListView.RefreshAllShownItem();
            noEventsFound.SetActive(false);

            if (!OrientationManager.IsLandscape)
                showWidget.Show();

            loadingCircle.SetActive(true);

            yield return SysalinHailTraceAPI.GetWeatherEventList(
                lat,
                lon,
                radius,
                minHailSize,
                page_size,
                page,
                startDate,
                endDate,
                false);

            loadingCircle.SetActive(false);

            var weatherEvent = SysalinHailTraceAPI.WeatherEvent;

            // With no events, the message stays for 2 seconds before the widget hides again in
            // portrait.
            if (weatherEvent == null || weatherEvent?.results == null || weatherEvent?.results.Count == 0)
            {
                noEventsFound.SetActive(true);
                areasCount.text = "0 events found";

                yield return new WaitForSeconds(2f);

                if (!OrientationManager.IsLandscape)
                    showWidget.Hide();

                yield break;
            }

            var count = weatherEvent?.results?.Count;


            noEventsFound.SetActive(count == 0);
            // The row count must equal results.Count, since rows index into that list.
            mLoopListView.SetListItemCount(count.GetValueOrDefault(), true);
            mLoopListView.RefreshAllShownItem();
            areasCount.text = weatherEvent.results.Count + " events found";
        }

        /// <summary>
        /// Rounds to the nearest minHailSizeStep and writes the snapped value back without
        /// notifying, so this listener does not re-enter. With the 0.25 step, 0.6 is 2.4 steps,
        /// rounded to 2, giving 0.50. 0.625 is exactly 2.5 steps, and Mathf.Round picks the even 2,
        /// also giving 0.50.
        /// </summary>
        private void SnapToStep(float value)
        {
            float snapped = Mathf.Round(value / minHailSizeStep) * minHailSizeStep;
            hailSizeText.text = snapped.ToString("0.00") + "\"";
            if (snapped != value)
                minHailSize.SetValueWithoutNotify(snapped);
        }

        /// <summary>
        /// Animates the map to coords at minZoomLevel.
        /// </summary>
        public void ZoomOut(Vector2 coords)
        {
            StartCoroutine(mapMover.ZoomLerp(coords, minZoomLevel));
        }
    }
}
