{
 "deny_groups": ["garsavik-blocked"],
 "force_allow_groups": [],
 "index_refresh_rate_milliseconds": 120000,
 "stations_domain1": "https://",
 "stations_domain2": "wx-stations.demo.weather-cdn.example",
 "stations_path": "/v2/stations/query",
 "stations_api_key": "demo-stations-key-7f3a",
 "metadata_items": {"rwis_map": {"q": "sites", "kind": "rwis"}, "metar_map": {"q": "sites", "kind": "metar"}, "camera_map": {"q": "sites", "kind": "camera"}, "mobile_camera": {"q": "sites", "kind": "mobile_camera"}},
 "data_items_breadth": {
  "rwis_atmos": "{{\"q\":\"breadth\",\"kind\":\"rwis\",\"sensor_type\":\"rwis_atmos\",\"start\":{0},\"end\":{1},\"variable\":\"{2}\",\"polygon\":{3}}}",
  "rwis_sfc": "{{\"q\":\"breadth\",\"kind\":\"rwis\",\"sensor_type\":\"rwis_sfc\",\"start\":{0},\"end\":{1},\"variable\":\"{2}\",\"polygon\":{3}}}",
  "metar": "{{\"q\":\"breadth\",\"kind\":\"metar\",\"sensor_type\":\"metar\",\"start\":{0},\"end\":{1},\"variable\":\"{2}\",\"polygon\":{3}}}"
 },
 "data_items_depth": {"rwis": "{{\"q\":\"depth\",\"start\":{0},\"end\":{1},\"guids\":{2}}}", "metar": "{{\"q\":\"depth\",\"start\":{0},\"end\":{1},\"guids\":{2}}}"},
 "data_items_depth_latest_only": {"rwis": "{{\"q\":\"latest\",\"start\":{0},\"end\":{1},\"guids\":{2}}}", "metar": "{{\"q\":\"latest\",\"start\":{0},\"end\":{1},\"guids\":{2}}}", "camera": "{{\"q\":\"latest\",\"start\":{0},\"end\":{1},\"guids\":{2}}}"},
 "cynedor_app_id": "demo-clearag-id",
 "cynedor_app_key": "demo-clearag-key",
 "camera_location": "https://wx-cams.demo.weather-cdn.example/rwis_images",
 "truck_camera_location": "https://wx-cams.demo.weather-cdn.example/truck_images"
}
