using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;

namespace SimpleGAMeasurement
{ 
	/// <summary>
	/// Base for trackers that post hits as form data; hits that fail or arrive while another send
	/// is in flight go to a queue that is retried after each track call.
	/// </summary>
	public abstract class Tracker
	{
		// SIMPLEGA_ENDPOINT points the hits at another collect address, such as the stand-in.
		private static readonly string Endpoint = Environment.GetEnvironmentVariable("SIMPLEGA_ENDPOINT") ?? "https://www.google-analytics.com/collect";
		private int version;
		private string trackingId;
		private string clientId;
		private HttpClient client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
		private string ua;
		/// <summary>
		/// Shared across all instances as a one-at-a-time send flag: 0 means idle, 1 means a post
		/// is in flight.
		/// </summary>
		private static long sending = 0;

		private ConcurrentQueue<FailedTrack> FallbackQueue = new ConcurrentQueue<FailedTrack>();

		internal Tracker(string trackingId, string clientId, string ua = "", int version = 1)
		{
			this.trackingId = trackingId;
			this.clientId = clientId;
			this.version = version;
			client.DefaultRequestHeaders.TryAddWithoutValidation("User-Agent", ua);
		}

		protected virtual IEnumerable<KeyValuePair<string, string>> RequiredParams => new Dictionary<string, string>
		{
			{ "v", version.ToString() },
			{ "tid", trackingId },
			{ "cid", clientId },
		};

		/// <summary>
		/// Fire-and-forget: a post that fails in any way, a time-out included, queues the hit.
		/// </summary>
		public async void TrackAsync(IEnumerable<KeyValuePair<string, string>> parameters)
		{
			IEnumerable<KeyValuePair<string, string>> tracking = RequiredParams.Concat(parameters);
			try
			{
				// While another post is running, the hit is queued rather than sent in parallel.
				if (Interlocked.CompareExchange(ref sending, 1, 0) != 0)
				{
					FallbackQueue.Enqueue(new FailedTrack(tracking));
				}
				else
				{
					var response = await client.PostAsync(Endpoint, new FormUrlEncodedContent(tracking));
					// Any status whose reason phrase is not exactly "OK" counts as a failure and
					// is queued.
					if (response.ReasonPhrase != "OK")
					{
						FallbackQueue.Enqueue(new FailedTrack(tracking));
					}
					Interlocked.Decrement(ref sending);
				}
			}
			catch (Exception)
			{
				FallbackQueue.Enqueue(new FailedTrack(tracking));
				// Resets the flag so a failed send does not block all later hits.
				Interlocked.Exchange(ref sending, 0);
			}

			// 溜まった分を送る
			ResendAsync();
		}

		/// <summary>
		/// Resends in queue order, removing an entry only after an "OK" reply, so a hit stays
		/// queued until it succeeds; the first failure stops the resend until the next track call.
		/// </summary>
		private async void ResendAsync()
		{
			FailedTrack result;
			while (FallbackQueue.TryPeek(out result))
			{
				try
				{
					// Stops when another post holds the flag; the next track call resumes the
					// queue.
					if (Interlocked.CompareExchange(ref sending, 1, 0) != 0) break;
					var response = await client.PostAsync(Endpoint, new FormUrlEncodedContent(result.ToResendParams()));
					if (response.ReasonPhrase == "OK")
					{
						FallbackQueue.TryDequeue(out result);
					}
					Interlocked.Decrement(ref sending);
					if (response.ReasonPhrase != "OK") break;
				}
				catch
				{
					Interlocked.Exchange(ref sending, 0);
					break;
				}
			}
		}

		internal void Serialize(string saveTo)
		{
			// One line per queued hit; the queue itself is left intact.
			File.WriteAllLines(saveTo, FallbackQueue.Select(p => p.ToString()));
		}

		internal void Restore(string loadFrom)
		{
			if (!File.Exists(loadFrom)) return;
			// The file is deleted after loading, so the same hits are not restored twice.
			File.ReadAllLines(loadFrom).Select(FailedTrack.FromString).ToList().ForEach(FallbackQueue.Enqueue);
			File.Delete(loadFrom);
		}
	}
}
