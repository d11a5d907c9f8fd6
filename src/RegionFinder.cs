/*
 * Finds the player's country and stores it as the static Region. GetGeographicalCoordinates starts
 * the device location service and waits up to about twenty seconds for a fix. It then reads one
 * latitude/longitude pair, stops the service and hands the pair to ReverseGeocode. ReverseGeocode
 * queries the Google Geocoding XML endpoint, pulls the country's short name from the first result
 * and passes it to SetCountry. SetCountry writes it to PlayerPrefs, Region and RegionFound, and to
 * the Parse user when that data is loaded. Both coroutines run on the singleton Instance, and any
 * failure along the way ends quietly with Region unchanged.
 */
using UnityEngine;
using System.Collections;
using System.Xml;

public class RegionFinder : Singleton<RegionFinder>
{

    static string _playerPrefsKey = "Country";

    public static string Region { get; private set; }

    public static bool RegionFound { get; private set; }
    
    void Start()
    {
        // Keeps this object alive across scene loads, because the coroutines started on it stop if
        // it is destroyed.
        DontDestroyOnLoad(this);
    }

    /// <summary>
    /// Gets the geographical coordinates.
    /// </summary>
	public static void GetGeographicalCoordinates()
    {
        // If the user has disabled location, nothing starts and Region stays as it was.
        if (Input.location.isEnabledByUser)
            Instance.StartCoroutine(Instance.GetGeographicalCoordinatesCoroutine());
    }

    IEnumerator GetGeographicalCoordinatesCoroutine()
    {
        Input.location.Start();
        // Counts one-second polls, so the service gets about 20 seconds to leave Initializing.
        int maximumWait = 20;

        while (Input.location.status == LocationServiceStatus.Initializing && maximumWait > 0)
        {
            yield return new WaitForSeconds(1);
            maximumWait--;
        }

        // A count that reached zero is treated as a timeout, and a Failed status as an error;
        // either way the service is stopped before giving up.
        if (maximumWait < 1 || Input.location.status == LocationServiceStatus.Failed)
        {
            Input.location.Stop();
            yield break;
        }

        var data = Input.location.lastData;
        float latitude = data.latitude;
        float longitude = data.longitude;
        // Only a single reading is needed, so the service is stopped straight after it.
        Input.location.Stop();

        ReverseGeocode(latitude, longitude);
    }

    /// <summary>
    /// Reverses the geocode.
    /// </summary>
    public static void ReverseGeocode(float latitude, float longitude)
    {
        Instance.StartCoroutine(Instance.ReverseGeocodeCoroutine(latitude, longitude));
    }
   
    IEnumerator ReverseGeocodeCoroutine(float latitude, float longitude)
    {
        WWW www = new WWW("https://maps.googleapis.com/maps/api/geocode/xml?latlng=" + latitude + "," + longitude + "&sensor=true");

        yield return www;
        if (www.error != null)
        {
            yield break;
        }

        XmlDocument reverseGeocodeResult = new XmlDocument();
        // With no resolver, the parser does not fetch external DTDs or entities named in the
        // response.
        reverseGeocodeResult.XmlResolver = null;
        reverseGeocodeResult.LoadXml(www.text);

        // The text of the first status element must be exactly "OK"; any other status ends the
        // lookup.
        if (reverseGeocodeResult.GetElementsByTagName("status").Item(0).ChildNodes.Item(0).Value != "OK")
        {
            yield break;
        }

        string countryCode = null;

        bool countryFound = false;

        // Only the first result is inspected. short_name is overwritten for each component, and
        // the loop breaks after the first component with a type of "country", so countryCode holds
        // that component's short name.
        foreach (XmlNode eachAdressComponent in reverseGeocodeResult.GetElementsByTagName("result").Item(0).ChildNodes)
        {
            if (eachAdressComponent.Name == "address_component")
            {
                foreach (XmlNode eachAddressAttribute in eachAdressComponent.ChildNodes)
                {
                    if (eachAddressAttribute.Name == "short_name")
                    {
                        countryCode = eachAddressAttribute.FirstChild.Value;
                    }

                    if (eachAddressAttribute.Name == "type" && eachAddressAttribute.FirstChild.Value == "country")
                    {
                        countryFound = true;
                    }
                }

                if (countryFound)
                {
                    break;
                }
            }
        }

        if (countryFound)
        {
            // Passing false means an already-set Region is not replaced by a location-derived one.
            SetCountry(countryCode, false);
        }
    }

    public static void SetCountry(string countryCode, bool overrideCode = true)
    {
        // Null or empty codes are ignored and leave RegionFound untouched.
        if (string.IsNullOrEmpty(countryCode))
            return;

        if (!overrideCode)
        {
            if (!string.IsNullOrEmpty(Region))
            {
                return;
            }
        }

        PlayerPrefs.SetString(_playerPrefsKey, countryCode);
        Region = countryCode;

        RegionFound = true;

        // save country to parse
        if (ParseManager.user.isDataLoaded)
        {
            // Sent only once the Parse user's data is loaded; otherwise the code is kept only
            // locally.
            ParseManager.user.SetData(ParseUserData.countryId, countryCode);
            ParseManager.user.SaveUserData(true);
        }
    }
}
