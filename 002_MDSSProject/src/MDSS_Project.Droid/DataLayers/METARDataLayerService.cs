/*
 * Shows weather-station reports as a symbol layer on a Mapbox map. AddMap stores the map.
 * ApplyGeom then runs on the main thread: it registers the station icon, builds a GeoJSON source
 * from the service's raw geometry and adds a hidden symbol layer over that source. ColorGeom shows
 * or hides the layer according to the MetarOn toggle. For a new timestamp it fetches summary
 * values on a background thread, stores them in each feature's properties under the timestamp
 * string, and then, on the main thread, pushes the features back to the source and labels each
 * symbol with that timestamp's value. Reset removes the layer and source and clears state, so
 * AddMap and ApplyGeom must run again before ColorGeom can do anything.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Graphics;
using Com.Mapbox.Geojson;
using Com.Mapbox.Mapboxsdk.Maps;
using Com.Mapbox.Mapboxsdk.Style.Expressions;
using Com.Mapbox.Mapboxsdk.Style.Layers;
using Com.Mapbox.Mapboxsdk.Style.Sources;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Platforms.Android;
using Newtonsoft.Json.Linq;
using GoogleGson;


namespace MDSS_Project.Droid
{
	public class METARDataLayerService : MvxMainThreadDispatchingObject, IMDSSSharedMETARDataLayerService
	{
		/// <summary>
		/// Null until AddMap and again after Reset; the main-thread callbacks check it before they
		/// touch the style.
		/// </summary>
		private MapboxMap MMapView;
		private SymbolLayer MetarLayer;
		private GeoJsonSource MetarSource;
		/// <summary>
		/// Parsed once in ApplyGeom. ColorGeom adds one property object per timestamp to each
		/// feature, so this collection also caches the values already fetched.
		/// </summary>
		private FeatureCollection Features;

		private readonly IAuthenticationService _authenticationService;
		private readonly IMETARService _metarService;
		private readonly IIndexService _indexService;
		private readonly ICommonService _commonService;

		private static readonly PropertyValue Vis = PropertyFactory.Visibility("visible");
		private static readonly PropertyValue NVis = PropertyFactory.Visibility("none");

		/// <summary>
		/// The last timestamp ColorGeom accepted. It skips repeated calls and lets a finished fetch
		/// see that a newer call has replaced it.
		/// </summary>
		private long CurrentTimestamp;

		/// <summary>
		/// Holds one JsonPrimitive per distinct value string, shared across features and
		/// timestamps; Reset does not clear it.
		/// </summary>
		private Dictionary<string, JsonPrimitive> primitiveLookup;
		private Dictionary<string, JsonObject> jsonObjectLookup;

                

		public METARDataLayerService(
				IAuthenticationService authenticationService,
				IMETARService metarService,
				IIndexService indexService,
		                ICommonService commonService)
		{
			_authenticationService = authenticationService;
			_metarService = metarService;
			_indexService = indexService;
			_commonService = commonService;
			primitiveLookup = new Dictionary<string, JsonPrimitive>();
			jsonObjectLookup = new Dictionary<string, JsonObject>();
		}

		//GEOMs
		public void AddMap(object map)
		{
			// The `as` cast gives null for any other object type, and every later use of the map
			// either checks for null or catches the error.
			MMapView = map as MapboxMap;
		}

		public void Reset()
		{
			// Each removal has its own try, so a failure (for example a null map, or a layer never
			// added) does not skip the other removal or the clearing below.
			try
			{
				MMapView.Style.RemoveLayer(MetarLayer);
			}
			catch
			{
			}
			try
			{
				MMapView.Style.RemoveSource(MetarSource);
			}
			catch{}



			// With the layer nulled, ColorGeom returns false until ApplyGeom builds the layer
			// again.
			this.MetarLayer = null;
			this.MetarSource = null;
			this.Features = null;
			CurrentTimestamp = 0;
			MMapView = null;

		}

		public Task ApplyGeom()
		{
			// Style changes are dispatched to the UI thread, and the returned task does not track
			// that dispatched work.
			this.InvokeOnMainThread(() =>
			   {
				   if (MMapView != null)
				   {
					   if (MMapView.Style != null)
					   {
						   MMapView.Style.AddImage(Constants.icon_faa_nws, BitmapFactory.DecodeResource(Mvx.Resolve<IMvxAndroidCurrentTopActivity>().Activity.Resources, Resource.Drawable.stations_icon_radec));


						   this.Features = FeatureCollection.FromJson(_metarService.RawGeom);

						   this.MetarSource = new GeoJsonSource("metar-source", Features);
						   MMapView.Style.AddSource(MetarSource);





						   // The layer refers to its source by the id "metar-source". It starts
						   // hidden (NVis) and stays hidden until ColorGeom shows it.
						   this.MetarLayer = new SymbolLayer("metar-layer", "metar-source");
						   MetarLayer.SetProperties(
							   PropertyFactory.IconImage(Constants.icon_faa_nws),
							   NVis);
						   MMapView.Style.AddLayer(MetarLayer);
					   }
				   }
			   });

			return Task.CompletedTask;
		}

		public async Task<bool> ColorGeom(long nowTimestamp = -1)
		{

			if (MetarLayer == null)
			{
				return false;
			}

			// Visibility is applied before the timestamp check, so turning MetarOn on or off takes
			// effect even when the timestamp is unchanged.
			if (this._commonService.MetarOn)
			{
				MetarLayer.SetProperties(
				Vis
				);
			}
			else
			{
				this.MetarLayer.SetProperties(
				NVis
				);
				return false;
			}

			if (nowTimestamp == CurrentTimestamp)
			{
				return false;
			}
			CurrentTimestamp = nowTimestamp;

			bool alreadyHaveData = false;

			// A call with 1000 looks for a property key "1000". If any feature has that key, the
			// fetch is skipped and the stored values are reused.
			foreach (var feature in Features.Features())
			{
				if (feature.Properties().Has(nowTimestamp.ToString()))
				{
					alreadyHaveData = true;
					break;
				}
			}


			await Task.Run(async () =>
			{
				try
				{
					if (!alreadyHaveData)
					{
						JObject reports = await _metarService.FetchMetarSummaryData(nowTimestamp);
						Dictionary<string, string> variable = _metarService.GetVariableWithName(_commonService.MetarVariable);
				
						foreach (var feature in Features.Features())
						{
							try
							{

								// The station GUID comes from the first device entry. A feature
								// without it throws here and is skipped, so it gets no entry for
								// this timestamp.
								string deviceGuid = feature.Properties().Get("devices").AsJsonArray.Get(0).AsJsonObject.Get("guid").AsString;


								// The object is added even when the value lookup below fails. The
								// feature then holds an empty entry, which the cache check above
								// still counts as data.
								JsonObject time = new JsonObject();


								try
								{
									string value = (string)reports[deviceGuid][0]["variable"];
									if (variable.ContainsKey("round"))
									{
										// The value is rounded to a whole number when the variable
										// has a "round" key: "12.6" becomes "13", and "12.5"
										// becomes "12" because Math.Round rounds halves to even by
										// default.
										value = Math.Round(Double.Parse(value),0).ToString();
									}

									if (!primitiveLookup.ContainsKey(value))
									{
										primitiveLookup.Add(value, new JsonPrimitive(value));
									}

									// This yields a property such as {"1000": {name: "13"}}, where
									// name is variable["variable"].
									time.Add(variable["variable"], primitiveLookup[value]);

								}
								catch (Exception) { }
								feature.Properties().Add(nowTimestamp.ToString(), time);

							}
							catch (Exception)
							{ }
						}
					}

					this.InvokeOnMainThread(() =>
					{
						try
						{
							if (MMapView != null)
							{

								// If a newer call has changed CurrentTimestamp, this result is not
								// displayed, but its values stay in Features for later reuse.
								if (CurrentTimestamp == nowTimestamp)
								{

									this.MetarSource.SetGeoJson(Features);


									MetarLayer.SetProperties(
					PropertyFactory.IconImage(Constants.icon_faa_nws),
					PropertyFactory.TextField(Expression.Get(_commonService.MetarVariable, Expression.Get(nowTimestamp.ToString()))),
										   Vis
									   );
								}
							}
						}
						catch (Exception)
						{
						}
					}, true);



				}
				catch (Exception)
				{
				}
			});



			// Returns true once the background work finishes, even if the fetch failed and the
			// errors were swallowed.
			return true;
		}

	}
}
