{
 "order": ["air_temperature", "dewpoint_temperature", "relative_humidity", "wind_direction_cardinal", "wind_speed_mph", "wind_gust_mph", "visibility", "weather", "cloud_cover_abbr"],
 "air_temperature": {"text": "Air Temp (F)", "cell_width": 100},
 "dewpoint_temperature": {"text": "Dew Point (F)", "cell_width": 100},
 "relative_humidity": {"text": "RH (%)", "cell_width": 100},
 "wind_direction_cardinal": {"text": "Wind Dir", "cell_width": 100},
 "wind_speed_mph": {"text": "Wind (mph)", "cell_width": 100},
 "wind_gust_mph": {"text": "Gust (mph)", "cell_width": 100},
 "visibility": {"text": "Visibility (mi)", "cell_width": 100},
 "weather": {"text": "Weather", "cell_width": 100},
 "cloud_cover_abbr": {"text": "Sky", "cell_width": 100},
 "round": {"air_temperature": 1, "dewpoint_temperature": 1, "relative_humidity": 1, "wind_speed_mph": 1, "wind_gust_mph": 1},
 "severities": {"-SN": [255, 240, 150], "SN": [255, 190, 110], "+SN": [255, 120, 120], "FZRA": [255, 120, 120], "BR": [220, 220, 220]}
}
