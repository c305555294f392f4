{
 "report_domain": "www.demo.weatherportal.example",
 "report_path": "/WebApps/WebMDSS/manual_report.pl",
 "reportable_road_conditions": [
  {"key": "DRY", "text": "Dry", "color": {"r": 0, "g": 170, "b": 0}},
  {"key": "WET", "text": "Wet", "color": {"r": 0, "g": 150, "b": 255}},
  {"key": "SLUSH", "text": "Slushy", "color": {"r": 255, "g": 221, "b": 0}},
  {"key": "SNOW", "text": "Snow Covered", "color": {"r": 255, "g": 136, "b": 0}},
  {"key": "ICE", "text": "Icy", "color": {"r": 220, "g": 0, "b": 0}}
 ],
 "reportable_weather_conditions": [
  {"key": "NOPRECIP", "text": "No Precipitation", "color": {"r": 0, "g": 170, "b": 0}},
  {"key": "LSNOW", "text": "Light Snow", "color": {"r": 255, "g": 221, "b": 0}},
  {"key": "HSNOW", "text": "Heavy Snow", "color": {"r": 255, "g": 136, "b": 0}},
  {"key": "RAIN", "text": "Rain", "color": {"r": 0, "g": 150, "b": 255}},
  {"key": "FZRA", "text": "Freezing Rain", "color": {"r": 220, "g": 0, "b": 0}},
  {"key": "BLSN", "text": "Blowing Snow", "color": {"r": 200, "g": 200, "b": 255}}
 ],
 "reportable_material_forms": [
  {"key": "DRY", "text": "Dry", "default_material_type": "NACL", "units": "lbs / ln mi"},
  {"key": "PREWET", "text": "Prewet", "default_material_type": "NACL", "units": "lbs / ln mi"},
  {"key": "LIQUID", "text": "Liquid", "default_material_type": "NACL", "units": "gal / ln mi"}
 ],
 "reportable_material_types": {
  "DRY": [{"key": "NACL", "text": "Salt (NaCl)"}, {"key": "SAND", "text": "Sand"}, {"key": "SALTSAND", "text": "Salt / Sand Mix"}],
  "PREWET": [{"key": "NACL", "text": "Salt (NaCl)"}, {"key": "SALTSAND", "text": "Salt / Sand Mix"}],
  "LIQUID": [{"key": "NACL", "text": "Salt Brine (NaCl)"}, {"key": "CACL2", "text": "Calcium Chloride"}]
 },
 "reportable_prewet_material_types": {"PREWET": [{"key": "NACL", "text": "Salt Brine (NaCl)"}, {"key": "CACL2", "text": "Calcium Chloride"}, {"key": "MGCL2", "text": "Magnesium Chloride"}]},
 "possible_prewet_rates": ["5", "8", "10", "12", "15"]
}
