/*
 * Runs CWeatherRequest against a real CWeatherServer on the loopback address. xUnit creates a
 * fresh server in the constructor for each test and stops it through Dispose. The expected names
 * and codes (Deutschland, 21335, 10238, Lüneb.Heide) come from weatherdata.xml beside the test
 * program, so these tests depend on that file's content. Together they cover a match, no match and
 * an unreachable server.
 */
using System;
using System.Net;
using System.Net.Sockets;
using hs_client_quad_weatherforecast;
using Xunit;

/// <summary>
/// The three requests (J1-J3) against the weather service stand-in, started on 127.0.0.1 and a free port.
/// </summary>
public class CWeatherRequestTests : IDisposable
{
    private readonly CWeatherServer myServer;
    private readonly CWeatherRequest myRequest;

    public CWeatherRequestTests()
    {
        // The listener prefix is only the root, so any path below it reaches the same server.
        string _address = "http://127.0.0.1:" + freePort() + "/";
        myServer = new CWeatherServer(_address);
        myServer.start();
        myRequest = new CWeatherRequest(_address + "dienste/wetter.xml", "test-client");
    }

    /// <summary>
    /// Closing the listener makes GetContext throw in the serving thread, which then returns.
    /// </summary>
    public void Dispose()
    {
        myServer.stop();
    }

    /// <summary>
    /// Port 0 lets the operating system pick an unused port. The port is read and the socket
    /// released at once so that HttpListener can bind it.
    /// </summary>
    private static int freePort()
    {
        TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        _listener.Start();
        int _port = ((IPEndPoint)_listener.LocalEndpoint).Port;
        _listener.Stop();
        return _port;
    }

    [Fact]
    public void GetCountriesListsEveryCountry()
    {
        CWeatherCountries _countries = myRequest.GetCountries("de");
        Assert.True(_countries.RequestOkay);
        Assert.True(_countries.CountryList.Count >= 2);
        Assert.All(_countries.CountryList, c => Assert.False(c.Name == "" || c.IsoCode == ""));
        Assert.Contains(_countries.CountryList, c => c.Name == "Deutschland" && c.IsoCode == "de");
    }

    [Fact]
    public void GetStationsFindsTheStationsOfACityCode()
    {
        // The server keeps every ort of land de whose plz attribute is a prefix of 21335, such as
        // "21" or "213". The count of two or more therefore depends on the data file.
        CWeatherStations _stations = myRequest.GetStations("de", "de", "21335");
        Assert.True(_stations.RequestOkay);
        Assert.True(_stations.StationList.Count >= 2);
        Assert.All(_stations.StationList, s => Assert.False(s.Name == "" || s.ID == ""));
        Assert.Contains(_stations.StationList, s => s.Name == "Lüneb.Heide");
    }

    [Fact]
    public void GetForecastGivesTheDaysFromToday()
    {
        CWeatherForecast _forecast = myRequest.GetForecast("de", "10238");
        Assert.True(_forecast.RequestOkay);
        Assert.NotEqual(DateTime.MinValue, _forecast.SyncTime);
        Assert.True(_forecast.DayList.Count >= 3);
        for (int _i = 0; _i < _forecast.DayList.Count; _i++)
        {
            CForecastDay _day = _forecast.DayList[_i];
            // The server dates the n-th tag element of the station as today plus n days, which is
            // what AddDays(_i) checks.
            Assert.Equal(DateTime.Today.AddDays(_i), _day.Date);
            Assert.NotEqual("", _day.DayName);
            Assert.True(_day.TempMax >= _day.TempMin);
            Assert.NotEqual("", _day.AfternoonID);
        }
    }

    [Fact]
    public void NoMatchGivesAnOkayEmptyAnswer()
    {
        // No plz in the data is a prefix of 99999 and no ort_id equals "unknown". The server
        // therefore returns an empty wetter root, which still counts as an okay answer.
        CWeatherStations _stations = myRequest.GetStations("de", "de", "99999");
        CWeatherForecast _forecast = myRequest.GetForecast("de", "unknown");
        Assert.True(_stations.RequestOkay && _forecast.RequestOkay);
        Assert.Empty(_stations.StationList);
        Assert.Empty(_forecast.DayList);
    }

    [Fact]
    public void NoServerGivesAFailedEmptyAnswer()
    {
        // Nothing listens on this port, so the connection fails. Each call must report that
        // through RequestOkay and empty lists rather than throw.
        CWeatherRequest _request = new CWeatherRequest("http://127.0.0.1:" + freePort() + "/dienste/wetter.xml", "test-client");
        CWeatherCountries _countries = _request.GetCountries("de");
        CWeatherStations _stations = _request.GetStations("de", "de", "21335");
        CWeatherForecast _forecast = _request.GetForecast("de", "10238");
        Assert.False(_countries.RequestOkay || _stations.RequestOkay || _forecast.RequestOkay);
        Assert.Empty(_countries.CountryList);
        Assert.Empty(_stations.StationList);
        Assert.Empty(_forecast.DayList);
    }
}
