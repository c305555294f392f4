{
 "items": [
  {"title": "Getting Started", "action": "url", "url": "https://www.demo.weatherportal.example/help/getting_started.html"},
  {
   "title": "Training",
   "action": "subpage",
   "subpage": {
    "items": [
     {"title": "Reading Route Alerts", "action": "url", "url": "https://www.demo.weatherportal.example/help/route_alerts.html"},
     {"title": "Operator Mode", "action": "url", "url": "https://www.demo.weatherportal.example/help/operator_mode.html"}
    ]
   }
  },
  {"title": "Contact Support", "action": "url", "url": "mailto:support@service.example"}
 ]
}
