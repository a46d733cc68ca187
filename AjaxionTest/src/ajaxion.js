// Client half of namespace Ajaxion: sends an Ajax event whose parameters travel in the query
// string under the event id, and hands the answer's text to the callback.
var ajaxion =
{
	Call: function (method, url, eventId, callback)
	{
		var element = document.getElementById(eventId);
		var value = element ? element.value : '';
		var request = new XMLHttpRequest();
		request.onreadystatechange = function ()
		{
			if (request.readyState == 4)
				callback(request.responseText);
		};
		request.open(method, url + '?' + eventId + '=' + encodeURIComponent(value), true);
		request.send(null);
	},

	Post: function (url, eventId, callback)
	{
		ajaxion.Call('POST', url, eventId, callback);
	}
};
