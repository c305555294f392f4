{
 "order": ["air_temperature", "dewpoint_temperature", "relative_humidity", "wind_direction_cardinal", "wind_speed_mph", "wind_gust_mph", "visibility", "precip_type"],
 "air_temperature": {"text": "Air Temp (F)", "cell_width": 100},
 "dewpoint_temperature": {"text": "Dew Point (F)", "cell_width": 100},
 "relative_humidity": {"text": "RH (%)", "cell_width": 100},
 "wind_direction_cardinal": {"text": "Wind Dir", "cell_width": 100},
 "wind_speed_mph": {"text": "Wind (mph)", "cell_width": 100},
 "wind_gust_mph": {"text": "Gust (mph)", "cell_width": 100},
 "visibility": {"text": "Visibility (mi)", "cell_width": 100},
 "precip_type": {"text": "Precip", "cell_width": 100},
 "round": {"air_temperature": 1, "dewpoint_temperature": 1, "relative_humidity": 1, "wind_speed_mph": 1, "wind_gust_mph": 1, "surface_temperature": 1, "subsurface_temperature": 1},
 "severities": {"snow": [255, 240, 150], "freezing rain": [255, 120, 120], "Snow/Ice Warning": [255, 120, 120], "Ice Watch": [255, 190, 110], "Wet": [200, 230, 255], "Chemically Wet": [200, 255, 200]},
 "info_panel": {
  "surface": [
   {"ident": "surface_temperature", "text": "Surface Temp", "units": "F"},
   {"ident": "sfc_condition", "text": "Condition", "units": ""},
   {"ident": "friction", "text": "Friction", "units": ""},
   {"ident": "freeze_point", "text": "Freeze Point", "units": "F"},
   {"ident": "chemical_factor", "text": "Chemical Factor", "units": ""}
  ]
 },
 "lookup": {"dry": {"text": "Dry"}, "wet": {"text": "Wet"}, "chemically wet": {"text": "Chemically Wet"}, "trace moisture": {"text": "Trace Moisture"}, "ice watch": {"text": "Ice Watch"}, "snow/ice warning": {"text": "Snow/Ice Warning"}}
}
