{
 "order": ["treatment", "treatment_rate", "treated_condition", "air_temp", "precip_type", "snow_rate", "wind_speed", "visibility", "untreated_condition", "untreated_pavement_temp"],
 "treatment": {"text": "Treatment", "variable": "maintenance_action_description", "category": "mdss", "cell_width": 220},
 "treatment_rate": {"text": "Rate", "variable": "maintenance_action_rate", "category": "mdss", "cell_width": 110},
 "treated_condition": {"text": "Treated Road", "variable": "pavement_conditions", "category": "mdss", "cell_width": 130},
 "air_temp": {"text": "Air Temp", "variable": "air_temp", "category": "weather", "cell_width": 90},
 "precip_type": {"text": "Precip", "variable": "precip_type", "category": "weather", "cell_width": 90},
 "snow_rate": {"text": "Snow Rate", "variable": "snow_rate", "category": "weather", "cell_width": 90},
 "wind_speed": {"text": "Wind", "variable": "wind_speed", "category": "weather", "cell_width": 80},
 "visibility": {"text": "Visibility", "variable": "visibility", "category": "weather", "cell_width": 90},
 "untreated_condition": {"text": "Untreated Road", "variable": "pavement_conditions", "category": "none", "cell_width": 130},
 "untreated_pavement_temp": {"text": "Pavement Temp", "variable": "pavement_temp", "category": "none", "cell_width": 110},
 "superheaders": [
  {"for": "mdss", "title": "MDSS Treatment", "cell_span": 3, "color": [40, 120, 255]},
  {"for": "weather", "title": "Weather", "cell_span": 5, "color": [90, 90, 90]},
  {"for": "none", "title": "No Treatment", "cell_span": 2, "color": [150, 150, 150]}
 ],
 "severities": {"low": [255, 240, 150], "moderate": [255, 190, 110], "high": [255, 120, 120]},
 "maintenance_colors": {"performed": [120, 170, 255], "imposed": [180, 140, 255], "plow_and_treat": [255, 170, 90], "plow": [255, 230, 120], "treat": [255, 150, 150], "anti_ice": [150, 230, 255]}
}
