{
 "order": ["cloud_cover_descriptor", "air_temp", "dew_point", "relative_humidity", "wind_speed", "wind_gust", "precip_prob", "conditional_prob_liquid", "conditional_prob_freezing", "conditional_prob_frozen", "precip_acc_period", "snow_acc_period"],
 "cloud_cover_descriptor": {"text": "Sky", "cell_width": 60, "severity": false, "type": "image", "descriptor": true},
 "air_temp": {"text": "Temp (F)", "cell_width": 80, "severity": false},
 "dew_point": {"text": "Dew Pt (F)", "cell_width": 80, "severity": false},
 "relative_humidity": {"text": "RH (%)", "cell_width": 80, "severity": false},
 "wind_speed": {"text": "Wind (mph)", "cell_width": 90, "severity": true},
 "wind_gust": {"text": "Gust (mph)", "cell_width": 90, "severity": true},
 "precip_prob": {"text": "Precip (%)", "cell_width": 90, "severity": false},
 "conditional_prob_liquid": {"text": "Rain (%)", "cell_width": 80, "severity": true, "severity_partner": "precip_acc_period"},
 "conditional_prob_freezing": {"text": "Frz Rain (%)", "cell_width": 90, "severity": true, "severity_partner": "precip_acc_period"},
 "conditional_prob_frozen": {"text": "Snow (%)", "cell_width": 80, "severity": true, "severity_partner": "snow_acc_period"},
 "precip_acc_period": {"text": "Precip (in)", "cell_width": 90, "severity": false},
 "snow_acc_period": {"text": "Snow (in)", "cell_width": 90, "severity": false},
 "severities": {"low": [255, 240, 150], "medium": [255, 190, 110], "high": [255, 120, 120]}
}
