using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;

namespace BelvaTec
{
    /// <summary>
    /// An interface for Stream-based connections (TCP, Serial port, etc.)
    /// </summary>
    public interface IKBConn : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Raised when a Frame is received from the connected device.
        /// </summary>
        /// <remarks>Action-arguments are (date, frame)</remarks>
        event Action<DateTime, byte[]> Received;

        /// <summary>
        /// Raises when a trash of data is received from the connected device.
        /// </summary>
        /// <remarks>Action-arguments are (date, trash)</remarks>
        event Action<DateTime, byte[]> Trash;
        
        /// <summary>
        /// Gets the Time of last datagram reception.
        /// </summary>
        /// <remarks>
        /// this property is not notified.
        /// </remarks>
        DateTime LastTimeFrameReceived { get;  }

        /// <summary>
        /// Gets the Time of last activity (datagram reception/send).
        /// </summary>
        /// <remarks>
        /// this property is not notified.
        /// </remarks>
        DateTime LastTimeActivity { get;  }

        /// <summary>
        /// Gets the connection string of this instance.
        /// </summary>
        string ConnectionString { get; }

        /// <summary>
        /// Gets a value that indicates whether this instance is connected to a device.
        /// </summary>
        bool IsConnected { get; }

        /// <summary>
        /// Connects to the device encapsulated by the connection string.
        /// </summary>
        /// <param name="connectionstring">The connection string identifies the serial device to connect with.</param>
        /// <returns></returns>
        /// <remarks>
        /// Equivalent to Connect(connectionstring, CancellationToken.None)
        /// </remarks>
        Task<bool> Connect(string connectionstring);

        /// <summary>
        /// Connects to the device encapsulated by the connection string.
        /// </summary>
        /// <param name="connectionstring">The connection string identifies the serial device to connect with.</param>
        /// <param name="token">A cancellation token to cancel the operation.</param>
        /// <returns></returns>
        /// <remarks>
        /// If the cancellation is requested, the connection status is undefined.
        /// Equivalent to Connect(connectionstring).Wait(token).
        /// </remarks>
        Task<bool> Connect(string connectionstring, CancellationToken token);

        /// <summary>
        /// Connects to the device encapsulated by the connection string with a timeout.
        /// </summary>
        /// <param name="connectionstring">The connection string identifies the serial device to connect with.</param>
        /// <param name="timeout">The operation timeout.</param>
        /// <returns></returns>
        /// <remarks>
        /// Equivalent to Connect(connectionstring, CancellationTokenSource(timeout).Token)
        /// </remarks>
        Task<bool> Connect(string connectionstring, TimeSpan timeout);

        /// <summary>
        /// Closes this connection.
        /// </summary>
        /// <returns></returns>
        /// <remarks>
        /// Equivalent to Disconnect(CancellationToken.None)
        /// </remarks>
        Task<bool> Disconnect();

        /// <summary>
        /// Closes this connection.
        /// </summary>
        /// <param name="token">A cancellation token to cancel the operation.</param>
        /// <returns></returns>
        /// <remarks>Equivalent to Disconnect().Wait(token)</remarks>
        Task<bool> Disconnect(CancellationToken token);

        /// <summary>
        /// Closes this connection with a timeout.
        /// </summary>
        /// <param name="timeout">The maximum Time span for the operation.</param>
        /// <returns></returns>
        /// <remarks>Equivalent to Disconnect(CancellationTokenSource(timeout).Token)</remarks>
        Task<bool> Disconnect(TimeSpan timeout);

        /// <summary>
        /// Sends a datagram to the connected device.  
        /// </summary>
        /// <param name="message">The datagram to be sent.</param>
        /// <returns></returns>
        /// <remarks>
        /// Equivalent to Send(buffer, CancellationToken.None)
        /// </remarks>
        Task<bool> Send(byte[] message);

        /// <summary>
        /// Sends a datagram to the connected device.        
        /// </summary>
        /// <param name="message">The datagram to be sent.</param>
        /// <param name="token">A cancellation token to cancel the operation.</param>
        /// <returns></returns>
        /// <remarks>
        /// Equivalent to Send(buffer).Wait(token)
        /// </remarks>
        Task<bool> Send(byte[] message, CancellationToken token);

        /// <summary>
        /// Sends a datagram to the connected device with a timeout.
        /// </summary>
        /// <param name="message">The datagram to be sent.</param>
        /// <param name="timeout">The maximum Time span for the send operation</param>
        /// <returns></returns>
        /// <remarks>
        /// Equivalent to Send(buffer, CancellationTokenSource(timeout).Token)
        /// </remarks>
        Task<bool> Send(byte[] message, TimeSpan timeout);

        /// <summary>
        /// Sends a datagram to the connected device and waits for an answer matching a filter.
        /// </summary>
        /// <param name="message">The datagram to be sent.</param>
        /// <param name="filter">A function to filter the Received datagrams.</param>
        /// <returns></returns>
        Task<byte[]> Ask(byte[] message, Func<byte[], bool>? filter = null);

        /// <summary>
        /// Sends a datagram to the connected device and waits for an answer  matching a filter with a timeout and 
        /// providing a cancellation token.
        /// </summary>
        /// <param name="message">The datagram to be sent.</param>
        /// <param name="filter">A function to filter the Received datagrams.</param>
        /// <param name="token">A cancellation token to cancel the operation.</param>
        /// <returns></returns>
        Task<byte[]> Ask(byte[] message, Func<byte[], bool>? filter, CancellationToken token);

        /// <summary>
        /// Sends a datagram to the connected device and waits for an answer  matching a filter with a timeout
        /// </summary>
        /// <param name="message">The datagram to be sent.</param>
        /// <param name="filter">A function to filter the Received datagrams.</param>
        /// <param name="timeout">The maximum Time span for the operation.</param>
        /// <returns></returns>
        Task<byte[]> Ask(byte[] message, Func<byte[], bool>? filter, TimeSpan timeout);

        /// <summary>
        /// Sends a datagram to the connected device and waits for an exclusive answer.                
        /// </summary>
        /// <param name="message">The datagram to be sent.</param>
        /// <returns></returns>
        Task<byte[]?> ExclusiveAsk(byte[]? message);

        /// <summary>
        /// Sends a datagram to the connected device and waits for an exclusive answer.        
        /// </summary>
        /// <param name="message">The datagram to be sent.</param>
        /// <param name="token">A cancellation token to cancel the operation.</param>
        /// <returns></returns>
        Task<byte[]?> ExclusiveAsk(byte[]? message, CancellationToken token);

        /// <summary>
        /// Sends a datagram to the connected device and waits for an exclusive answer.        
        /// </summary>
        /// <param name="message">The datagram to be sent.</param>
        /// <param name="timeout">The timeout for the operation.</param>
        /// <returns></returns>
        Task<byte[]?> ExclusiveAsk(byte[]? message, TimeSpan timeout);

        /// <summary>
        /// Sends a datagram to the connected device and waits for an exclusive answer matching a filter.
        /// </summary>
        /// <param name="message">The datagram to be sent.</param>
        /// <param name="filter">A function to filter the Received datagrams.</param>
        /// <returns></returns>
        Task<byte[]> ExclusiveAsk(byte[] message, Func<byte[], bool>? filter);

        /// <summary>
        /// Sends a datagram to the connected device and waits for an exclusive answer matching a filter with a timeout 
        /// and providing a cancellation token.
        /// </summary>
        /// <param name="message">The datagram to be sent.</param>
        /// <param name="filter">A function to filter the Received datagrams.</param>
        /// <param name="token">A cancellation token to cancel the operation.</param>
        /// <returns></returns>
        Task<byte[]> ExclusiveAsk(byte[] message, Func<byte[], bool>? filter, CancellationToken token);

        /// <summary>
        /// Sends a datagram to the connected device and waits for an exclusive answer matching a filter with a timeout
        /// </summary>
        /// <param name="message">The datagram to be sent.</param>
        /// <param name="filter">A function to filter the Received datagrams.</param>
        /// <param name="timeout">The maximum Time span for the operation.</param>
        /// <returns></returns>
        Task<byte[]> ExclusiveAsk(byte[] message, Func<byte[], bool>? filter, TimeSpan timeout);

        /// <summary>
        /// Sends a datagram to the connected device and waits for an exclusive answer matching a filter while filtering the previously
        /// received unfiltered datagrams.
        /// </summary>
        /// <param name="message">The datagram to be sent.</param>
        /// <param name="filter">A function to filter the Received datagrams.</param>
        /// <param name="drop">A function to filter the previously received datagrams that must be dropped before send.</param>
        /// <returns></returns>
        Task<byte[]> ExclusiveAsk(byte[] message, Func<byte[], bool>? filter, Func<byte[], bool>? drop);

        /// <summary>
        /// Sends a datagram to the connected device and waits for an exclusive answer matching a filter while filtering the previously
        /// received unfiltered datagrams with a timeout 
        /// and providing a cancellation token.
        /// </summary>
        /// <param name="message">The datagram to be sent.</param>
        /// <param name="filter">A function to filter the Received datagrams.</param>
        /// <param name="drop">A function to filter the previously received datagrams that must be dropped before send.</param>
        /// <param name="token">A cancellation token to cancel the operation.</param>
        /// <returns></returns>
        Task<byte[]> ExclusiveAsk(byte[] message, Func<byte[], bool>? filter, Func<byte[], bool>? drop, CancellationToken token);

        /// <summary>
        /// Sends a datagram to the connected device and waits for an exclusive answer matching a filter while filtering the previously
        /// received unfiltered datagrams with a timeout.
        /// </summary>
        /// <param name="message">The datagram to be sent.</param>
        /// <param name="filter">A function to filter the Received datagrams.</param>
        /// <param name="drop">A function to filter the previously received datagrams that must be dropped before send.</param>
        /// <param name="timeout">The maximum Time span for the operation.</param>
        /// <returns></returns>
        Task<byte[]> ExclusiveAsk(byte[] message, Func<byte[], bool>? filter, Func<byte[], bool>? drop, TimeSpan timeout);

        
    }

}
