/*
 * Wraps a ClientWebSocket as a BelvaTecBase connection. Connect replaces any existing socket and
 * starts Listen, which joins received fragments into whole messages and reports each through
 * ReportNewFrame. Send lets only one write run at a time through a semaphore. Disconnect cancels
 * the listener's token source, Connect lets the old loop end before it opens the next socket, and
 * the cached wsstate flag lets IsConnected raise a change notification when the socket state
 * changes.
 */
using System.Net.WebSockets;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using BelvaTec;

namespace WSConn
{
	public class WSConnection : BelvaTecBase
	{
		protected string connectionstring;
		private ClientWebSocket WSClient;

		protected CancellationTokenSource cts;
		protected bool wsstate = true;
		protected Task listener = Task.CompletedTask;

		protected SemaphoreSlim sSending = new SemaphoreSlim(1, 1);

		public WSConnection() { }

		public WSConnection(string connectionString)
		{
			this.connectionstring = connectionString;
		}

		public WSConnection(ClientWebSocket client)
		{
			WSClient = client;
			// Listening starts only if the given socket is already open.
			if (_isconnected) { listener = Listen(); }
		}

		public override string ConnectionString => connectionstring;

		public override bool IsConnected
		{
			get
			{
				// wsstate is read before _isconnected, so the old cached value is compared with
				// the live one. Because _isconnected also refreshes wsstate, the value returned is
				// the live state.
				if (wsstate != _isconnected)
				{
					NotifyChange("IsConnected");
				}
				return wsstate;
			}
		}

		public override async Task<bool> Connect(string connectionstring, CancellationToken token)
		{
			Uri uri;
			try
			{
				uri = new Uri(connectionstring);
			}
			catch
			{
				throw new ArgumentException("connectionstring");
			}

			// Any previous socket and listener are torn down before the new socket is created, and
			// the old listen loop is let end first unless the caller's token is cancelled first, so
			// that it can neither read the next socket nor clear the new token source.
			await Disconnect(token);
			await Task.WhenAny(listener, Task.Delay(Timeout.Infinite, token));

			this.connectionstring = uri.AbsoluteUri;

			var client = new ClientWebSocket();

			try
			{
				await client.ConnectAsync(uri, token);
				// A socket that throws or does not end up Open is disposed and never stored, so
				// Connect returns false.
				if (client.State == WebSocketState.Open)
				{
					WSClient = client;
					listener = Listen();
				}
				else
				{
					client.Dispose();
				}
			}
			catch
			{
				client.Dispose();
			}

			return IsConnected;
		}

		public override Task<bool> Disconnect(CancellationToken token)
		{
			try
			{
				cts?.Cancel();
			}catch(ObjectDisposedException)
			{

			}
			try
			{
				WSClient?.Dispose();
			}
			catch { }

			WSClient = null;

			// The listen loop is not waited for here: Dispose waits for Disconnect, maybe on the
			// thread that the loop's change notification waits for.
			return Task.FromResult(!IsConnected);
		}

		public override async Task<bool> Send(byte[] message, CancellationToken token)
		{
			if(IsConnected && message != null && message.Length > 0)
			{
				try
				{
					// ClientWebSocket permits only one pending send, so concurrent calls queue
					// here. Any failure makes Send return false.
					await sSending.WaitAsync(token);
					try
					{
						await WSClient.SendAsync(new ArraySegment<byte>(message), WebSocketMessageType.Text, true, token);
						return true;
					}
					finally
					{
						sSending.Release();
					}
				}
				catch
				{

				}
			}

			return false;
		}
		
		protected virtual bool _isconnected
		{
			get
			{
				var state = WSClient?.State == WebSocketState.Open;
				this.wsstate = state;
				return state;
			}
		}

		protected async Task Listen()
		{
			// The buffer holds 102400 bytes, and the fragments of one message are appended at
			// offset until EndOfMessage.
			var buffer = new byte[1024*100];
			var offset = 0;

			using (cts = new CancellationTokenSource())
			{
				while (IsConnected && !cts.IsCancellationRequested)
				{
					try
					{
						var result = await WSClient.ReceiveAsync(new ArraySegment<byte>(buffer, offset, buffer.Length - offset), cts.Token);

						if (result.EndOfMessage)
						{
							ReportNewFrame(DateTime.Now, buffer.Take(result.Count + offset).ToArray());
							offset = 0;
						}
						else
						{
							offset += result.Count;
						}

						// If the buffer fills before the message ends, the gathered bytes are
						// dropped and collection starts over.
						if (offset == buffer.Length)
						{
							offset = 0;
						}
					}
					catch
					{
						offset = 0;
					}
				}
			}

			// Cleared so that Disconnect skips cancelling a disposed source.
			cts = null;
		}
	}
}
