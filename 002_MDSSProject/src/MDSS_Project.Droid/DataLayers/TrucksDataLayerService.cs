/*
 * Draws vehicle positions as an icon layer on a Mapbox map and rebuilds the source and layer on
 * every ColorGeom call. ApplyGeom only registers one image per possible icon name, taking each
 * drawable from AndroidLookups. ColorGeom fetches trucks for a time window ending at the given
 * timestamp and tags each feature with an icon name. It then converts the result into a Mapbox
 * FeatureCollection and, on the main thread, replaces the old source and layer. When TrucksOn is
 * off, ColorGeom removes the layer and source instead. CurrentTimestamp lets results from a call
 * that a newer call has replaced be dropped.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Content.Res;
using Android.Graphics;
using Com.Mapbox.Geojson;
using Com.Mapbox.Mapboxsdk.Maps;
using Com.Mapbox.Mapboxsdk.Style.Expressions;
using Com.Mapbox.Mapboxsdk.Style.Layers;
using Com.Mapbox.Mapboxsdk.Style.Sources;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Platforms.Android;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MDSS_Project.Droid
{
	public class TrucksDataLayerService : MvxMainThreadDispatchingObject, IMDSSSharedTrucksDataLayerService
	{
		private MapboxMap MMapView;
		private SymbolLayer TruckLayer;
		private GeoJsonSource TruckSource;
		private FeatureCollection Features;


		private ITruckService _truckService;
		private IAuthenticationService _authenticationService;
		private IIndexService _indexService;
		private ICommonService _commonService;

		private static readonly PropertyValue Vis = PropertyFactory.Visibility("visible");
		private static readonly PropertyValue NVis = PropertyFactory.Visibility("none");

		/// <summary>
		/// Maps an icon name to an Android drawable resource id. It must hold every name in
		/// PossibleTruckImageNames before ApplyGeom runs, or the indexer there throws.
		/// </summary>
		public Dictionary<string, int> AndroidLookups { get; private set; }

		private long CurrentTimestamp;

		public TrucksDataLayerService(
			ITruckService truckService,
			IAuthenticationService authenticationService,
		    IIndexService indexService,
		    ICommonService commonService)
		{
			_truckService = truckService;
			_authenticationService = authenticationService;
			_indexService = indexService;
			_commonService = commonService;
			AndroidLookups = new Dictionary<string, int>();
		}

		//GEOMs
		public void AddMap(object map)
		{
			MMapView = map as MapboxMap;
		}

		public void Reset()
		{
			try
			{
				MMapView.Style.RemoveLayer(TruckLayer);
			}
			catch
			{
			}
			try
			{
				MMapView.Style.RemoveSource(TruckSource);
			}
			catch { }



			this.TruckLayer = null;
			this.TruckSource = null;
			this.Features = null;
			MMapView = null;

		}

		public Task ApplyGeom()
		{
			this.InvokeOnMainThread(() =>
			{
				if (MMapView != null)
				{
					if (MMapView.Style != null)
					{
						foreach (string key in _truckService.PossibleTruckImageNames)
						{
							MMapView.Style.AddImage(key, BitmapFactory.DecodeResource(Mvx.Resolve<IMvxAndroidCurrentTopActivity>().Activity.Resources, AndroidLookups[key]));
						}
					}
				}
			});

			return Task.CompletedTask;
		}


		public async Task<bool> ColorGeom(long nowTimestamp = -1)
		{
			// The window is 1800 timestamp units wide: a nowTimestamp of 5000 gives a window of
			// 3200 to 5000.
			long startTime = nowTimestamp - (1800 * (1));
			long endTime = nowTimestamp;

			// This is set before the await, so a later call overwrites it and the check after the
			// fetch drops this call's results.
			CurrentTimestamp = nowTimestamp;


			await Task.Run(async () =>
			{
				// When trucks are turned off, the layer and source are removed and the fields
				// nulled, so the next call with trucks on builds them fresh.
				if (!_commonService.TrucksOn)
				{
					this.InvokeOnMainThread(() =>
					{
						if (MMapView != null)
						{
							if (TruckLayer != null)
							{
								MMapView.Style.RemoveLayer(TruckLayer);
							}
							if (TruckSource != null)
							{
								MMapView.Style.RemoveSource(TruckSource);
							}
						}
						this.TruckLayer = null;
						this.TruckSource = null;
					}, true);
					return;
				}

				JObject trucks = await _truckService.GetTrucksBreadth(startTime, endTime, (string)_commonService.GroupConf["mdcavl_group"]);

				if (CurrentTimestamp != nowTimestamp)
				{
					return;
				}

				// Each feature gets an "icon" property, which the layer's IconImage expression
				// reads to pick its registered image.
				foreach (JObject truck in trucks["features"])
				{
					JObject properties = (JObject)truck["properties"];
					properties["icon"] = _truckService.GetIconNameForProperties(properties);
				}

				// The data goes through a JSON string to turn the Newtonsoft JObject into a Mapbox
				// FeatureCollection.
				string json = JsonConvert.SerializeObject(trucks);
				this.Features = FeatureCollection.FromJson(json);

				this.InvokeOnMainThread(() =>
				{
					if (MMapView != null)
					{

						try
						{
							// The catch covers the first call, when no layer or source exists yet.
							MMapView.Style.RemoveLayer(TruckLayer);
						}
						catch
						{
						}
						try
						{
							MMapView.Style.RemoveSource(TruckSource);
						}
						catch { }

						// The ids are fixed, which is why the old source and layer are removed
						// first.
						this.TruckSource = new GeoJsonSource("trucks-source", Features);
						this.TruckLayer = new SymbolLayer("trucks-layer", "trucks-source");
						// IconAllowOverlap(true) lets trucks that are close together all be drawn
						// instead of some being hidden.
						TruckLayer.SetProperties(
											PropertyFactory.IconImage(Expression.Get("icon")),
											PropertyFactory.IconAllowOverlap(Expression.Literal(true)),
											Vis
											);
						try
						{
							// The source is added before the layer because the layer refers to the
							// source by id.
							MMapView.Style.AddSource(TruckSource);
							MMapView.Style.AddLayer(TruckLayer);
						}
						catch { }

					}
				}, true);


			});



			return true;
		}

	}
}
