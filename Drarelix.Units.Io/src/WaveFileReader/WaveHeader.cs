/*
 * Reads a wave file's channel count and sample rate, caching the result per path and reusing it
 * while the file's last-write time is unchanged.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using Drarelix.Viper.Api;
using Drarelix.Viper.Model;
using NAudio.Wave;

namespace Drarelix.Units.Io.WaveFileReader;

public static class WaveHeader
{
	private static readonly ConcurrentDictionary<string, CacheEntry> Cache = new();
	
	public static ValueCollection ReadFile(string filePath)
	{
		var updatedLastWrite = File.GetLastWriteTimeUtc(filePath);
		if (Cache.TryGetValue(filePath, out var cacheEntry) && updatedLastWrite == cacheEntry.LastWrite)
		{
			return cacheEntry.Values;
		}
			
		using var waveFile = new global::NAudio.Wave.WaveFileReader(filePath);
		var headerValues = new ValueCollection
		{
			{ "channels", waveFile.WaveFormat.Channels },
			{ "frequency", waveFile.WaveFormat.SampleRate },
		};

		// A first read or a changed timestamp replaces the entry; concurrent misses each read the
		// file, and the last store wins.
		Cache[filePath] = new CacheEntry(updatedLastWrite, headerValues);
		
		return headerValues;
	}

	private record CacheEntry(DateTime LastWrite, ValueCollection Values);

}
