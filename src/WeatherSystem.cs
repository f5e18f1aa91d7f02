using UnityEngine;

/// <summary>
/// Keeps the weather and plays the rain particles while it rains.
/// </summary>
public class WeatherSystem : Singleton<WeatherSystem>
{
    public enum Weather
    {
        Sunny,
        Rainy,
    }

    public Weather weather;
    private ParticleSystem rain;

    void Awake()
    {
        rain = gameObject.EnsureComp<ParticleSystem>();
    }

    public void ChangeWeather(Weather w)
    {
        weather = w;
        if (w == Weather.Rainy)
            rain.Play();
        else
            rain.Stop();
    }
}
