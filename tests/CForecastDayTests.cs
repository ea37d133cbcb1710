/*
 * Tests how CForecastDay reads one forecast day from an XmlReader standing on its tag element. A
 * complete element must fill every property. A datum that is not in yyyy-MM-dd form must leave
 * Date at its default while the other children are still read.
 */
using System;
using System.IO;
using System.Xml;
using hs_client_quad_weatherforecast;
using Xunit;

public class CForecastDayTests
{
    /// <summary>
    /// MoveToContent skips any prolog and stops on the tag root element, so the constructor is
    /// handed the reader on that element.
    /// </summary>
    private static CForecastDay readDay(string _xml)
    {
        XmlReader _reader = XmlReader.Create(new StringReader(_xml));
        _reader.MoveToContent();
        return new CForecastDay(_reader);
    }

    [Fact]
    public void FullDayGivesEveryValue()
    {
        CForecastDay _day = readDay("<tag><datum>2026-12-10</datum><wochentag>Donnerstag</wochentag><tmax>7</tmax><tmin>-2</tmin>"
            + "<vmtext>Nebel</vmtext><nmtext>sonnig</nmtext><abtext>klar</abtext><vmws>45</vmws><nmws>0</nmws><abws>1</abws></tag>");
        Assert.Equal(new DateTime(2026, 12, 10), _day.Date);
        Assert.Equal("Donnerstag", _day.DayName);
        Assert.Equal(7d, _day.TempMax);
        Assert.Equal(-2d, _day.TempMin);
        // The six weather ids stay strings, so "45", "0" and "1" are compared as text, not as
        // numbers.
        Assert.Equal(new[] { "Nebel", "sonnig", "klar", "45", "0", "1" },
            new[] { _day.MorningText, _day.AfternoonText, _day.EveningText, _day.MorningID, _day.AfternoonID, _day.EveningID });
    }

    [Fact]
    public void DateNotInIsoFormatIsLeftUnsetAndTheRestIsRead()
    {
        // Only datum, wochentag, tmax and nmws are given, and nmws comes after the bad date. The
        // checks show that reading does not stop at the date, and that missing children are simply
        // not required.
        CForecastDay _day = readDay("<tag><datum>10.12.2026</datum><wochentag>Donnerstag</wochentag><tmax>7</tmax><nmws>3</nmws></tag>");
        Assert.Equal(default(DateTime), _day.Date);
        Assert.Equal("Donnerstag", _day.DayName);
        Assert.Equal(7d, _day.TempMax);
        Assert.Equal("3", _day.AfternoonID);
    }
}
