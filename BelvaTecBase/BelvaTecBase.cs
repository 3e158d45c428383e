using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace BelvaTec
{
    /// <summary>
    /// Base type for Stream-based connections (TCP, Serial port, etc.)
    /// </summary>
    public abstract class BelvaTecBase : IKBConn
    {
        #region Datagram Validation Function delegate

        /// <summary>
        /// Datagram validation function type declaration.
        /// </summary>
        /// <param name="buffer">Buffer to be analysed</param>
        /// <param name="start">the start of a frame within the buffer, if frame exists.</param>
        /// <param name="count">The length of the frame, if frame exists.</param>
        /// <returns></returns>
        public delegate bool DatagramValidation(List<byte> buffer, out int start, out int count);

        #endregion

        #region IKBConn Interface

        /// <summary>
        /// Gets the connection string of the current instance.
        /// </summary>
        public abstract string ConnectionString { get; }

        /// <summary>
        /// Gets a value that indicates whether this ISerialConnection instance is connected to a serial port.
        /// </summary>
        public abstract bool IsConnected { get; }

        /// <summary>
        /// Connects to the device encapsulated by the connection string.
        /// </summary>
        /// <param name="connectionstring">The connection string identifies the serial device to connect with.</param>
        /// <param name="token">A cancellation token to cancel the operation.</param>
        /// <returns></returns>
        /// <remarks>
        /// If the cancellation is requested, the connection status is undefined.
        /// </remarks>
        public abstract Task<bool> Connect(string connectionstring, CancellationToken token);

        /// <summary>
        /// Closes the device of this ISerialConnection instance.
        /// </summary>
        /// <param name="token">A cancellation token to cancel the operation.</param>
        /// <returns></returns>
        public abstract Task<bool> Disconnect(CancellationToken token);

        /// <summary>
        /// Sends a datagram to the connected device.        
        /// </summary>
        /// <param name="message">The datagram to be sent.</param>
        /// <param name="token">A cancellation token to cancel the operation.</param>
        /// <returns></returns>
        public abstract Task<bool> Send(byte[] message, CancellationToken token);

        /// <summary>
        /// Raised when a Frame is received from the connected device.
        /// </summary>
        /// <remarks>Action-arguments are (time, frame)</remarks>
        public virtual event Action<DateTime, byte[]> Received;

        /// <summary>
        /// Raises when a trash of data is received from the connected device.
        /// </summary>
        /// <remarks>Action-arguments are (time, trash)</remarks>
        public virtual event Action<DateTime, byte[]> Trash;

        #endregion

        #region INotifyPropertyChanged Interface

        /// <summary>
        /// Event raised when properties state change.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Handles the PropertyChanged event.
        /// </summary>
        /// <param name="name">Name of the property whose state has changed.</param>
        protected virtual void NotifyChange([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        #endregion

        #region IDisposable Interface

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public virtual void Dispose()
        {
            Disconnect().Wait();            
            PropertyChanged = null;
            Received = null;
            Trash = null;
            Sync_Lock?.Dispose();
            Buffer_Lock?.Dispose();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Monitor object for Thread-Sync. (Exclusive Ask)
        /// </summary>
        public SemaphoreSlim Sync_Lock = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Monitor object for Thread-Safe event using/installation
        /// </summary>
        public SemaphoreSlim Buffer_Lock = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Gets the Time of last datagram reception.
        /// </summary>
        /// <remarks>
        /// this property is not notified.
        /// </remarks>
        public virtual DateTime LastTimeFrameReceived { get => lasttimeframereceived; private set => lasttimeactivity = lasttimeframereceived = value; }

        /// <summary>
        /// Gets the Time of last activity (data/frame reception or send).
        /// </summary>
        /// <remarks>
        /// this property is not notified.
        /// </remarks>
        public virtual DateTime LastTimeActivity { get => lasttimeactivity; set => lasttimeactivity = value; }

        /// <summary>
        /// Gets or sets the maxmimum size of the buffer.        
        /// </summary>
        public virtual int MAX_BUFFER_SIZE { get; set; } = 1024 * 1024;

        #endregion

        #region IConnBase Interface ImplementatioN

        /// <summary>
        /// Connect to the device using a default cancelation token (none)
        /// </summary>
        /// <param name="connectionstring">The connection string identifies the serial device to connect with.</param>
        /// <returns></returns>
        public virtual async Task<bool> Connect(string connectionstring)
        {
            return await Connect(connectionstring, CancellationToken.None);
        }

        /// <summary>
        /// Connect to the device using a timeout for the operation
        /// </summary>
        /// <param name="connectionstring">The connection string identifies the serial device to connect with.</param>
        /// <param name="timeout">The maximum Time span for the connect operation</param>
        /// <returns></returns>
        /// <exception cref="TimeoutException"></exception>
        public virtual async Task<bool> Connect(string connectionstring, TimeSpan timeout)
        {
            try
            {
                using (CancellationTokenSource cts = new CancellationTokenSource(timeout))
                {
                    return await Connect(connectionstring, cts.Token);
                }
            }
            catch (OperationCanceledException)
            {
                throw new TimeoutException();
            }
        }

        /// <summary>
        /// Closes the device of this ISerialConnection instance.
        /// </summary>
        /// <returns></returns>
        public virtual async Task<bool> Disconnect()
        {
            return await Disconnect(CancellationToken.None);
        }

        /// <summary>
        /// Disconnect from the device using a timeout for the operation.
        /// </summary>
        /// <param name="timeout">The maximum Time span for the disconnect operation</param>
        /// <returns></returns>
        /// <exception cref="TimeoutException"></exception>
        public virtual async Task<bool> Disconnect(TimeSpan timeout)
        {
            try
            {
                using (CancellationTokenSource cts = new CancellationTokenSource(timeout))
                {
                    return await Disconnect(cts.Token);
                }
            }
            catch (OperationCanceledException)
            {
                throw new TimeoutException();
            }
        }

        /// <summary>
        /// Sends a datagram to the connected device.        
        /// </summary>
        /// <param name="message">The datagram to be sent.</param>
        /// <returns></returns>
        public virtual async Task<bool> Send(byte[] message)
        {
            return await Send(message, CancellationToken.None);
        }

        /// <summary>
        /// Sends a datagram to the connected device with a timeout.
        /// </summary>
        /// <param name="message">The datagram to be sent.</param>
        /// <param name="timeout">The maximum Time span for the send operation</param>
        /// <returns></returns>
        /// <exception cref="TimeoutException"></exception>
        public virtual async Task<bool> Send(byte[] message, TimeSpan timeout)
        {
            try
            {
                using (CancellationTokenSource cts = new CancellationTokenSource(timeout))
                {
                    return await Send(message, cts.Token);
                }
            }
            catch (OperationCanceledException)
            {
                throw new TimeoutException();
            }
        }

        /// <summary>
        /// Sends a datagram to the connected device and waits for an answer matching a filter.
        /// </summary>
        /// <param name="message">The datagram to be sent.</param>
        /// <param name="filter">A function to filter the Received datagrams.</param>
        /// <returns></returns>
        public virtual async Task<byte[]> Ask(byte[] message, Func<byte[], bool> filter = null)
        {
            return await Ask(message, filter, CancellationToken.None);
        }

        /// <summary>
        /// Sends a datagram to the connected device and waits for an answer matching a filter with a timeout
        /// </summary>
        /// <param name="message">The datagram to be sent.</param>
        /// <param name="filter">A function to filter the Received datagrams.</param>
        /// <param name="token">A cancellation token to cancel the operation.</param>
        /// <returns></returns>
        public virtual async Task<byte[]> Ask(byte[] message, Func<byte[], bool>? filter, CancellationToken token)
        {                        
            object monitor = new();
            byte[]? result = null;
            Exception? exception = null;
            
            using var filter_done = new SemaphoreSlim(0); // Acts as 'done' flag
            {
                await Buffer_Lock.WaitAsync(token); // do not send data while processing a received frame.
                try
                {
                    // Install filter
                    Received += Filter;

                    // Send data; a message that is not sent gets no answer
                    if (!await Send(message, token)) throw new InvalidOperationException("The message was not sent.");
                }
                catch (Exception ex)
                {                    
                    try { Received -= Filter; } catch { }
                    exception = ex;
                }
                finally
                {
                    Buffer_Lock.Release();
                }
                
                if (exception == null) 
                    try { await filter_done.WaitAsync(token); }
                    finally { try { Received -= Filter; } catch { } }
            }
            
            return result ?? throw exception;
                        
            #region Received Event Implementation

            void Filter(DateTime date, byte[]? msg)
            {
                lock (monitor)
                {
                    try
                    {
                        if (result == null && exception == null && 
                            !token.IsCancellationRequested && (filter?.Invoke(msg) ?? true))
                        {
                            result = msg;
                            filter_done.Release();
                        }
                    }
                    catch (Exception ex)
                    {
                        if (exception == null) exception = ex;
                        filter_done.Release();
                    }
                }
            }
            #endregion
        }

        /// <summary>
        /// Sends a datagram to the connected device and waits for an answer  matching a filter with a timeout.
        /// </summary>
        /// <param name="message">The datagram to be sent.</param>
        /// <param name="filter">A function to filter the Received datagrams.</param>
        /// <param name="timeout">The maximum Time span for the operation.</param>
        /// <returns></returns>
        /// <exception cref="TimeoutException"></exception>
        public virtual async Task<byte[]> Ask(byte[] message, Func<byte[], bool> filter, TimeSpan timeout)
        {
            try
            {
                using (CancellationTokenSource cts = new CancellationTokenSource(timeout))
                {
                    return await Ask(message, filter, cts.Token);
                }
            }
            catch (OperationCanceledException)
            {
                throw new TimeoutException();
            }
        }

        /// <summary>
        /// Sends a datagram to the connected device and waits for an exclusive answer.                
        /// </summary>
        /// <param name="message">The datagram to be sent.</param>
        /// <returns></returns>
        public async Task<byte[]?> ExclusiveAsk(byte[]? message)
        {
            return await ExclusiveAsk(message, null, null, CancellationToken.None);
        }

        /// <summary>
        /// Sends a datagram to the connected device and waits for an exclusive answer.        
        /// </summary>
        /// <param name="message">The datagram to be sent.</param>
        /// <param name="token">A cancellation token to cancel the operation.</param>
        /// <returns></returns>
        public async Task<byte[]?> ExclusiveAsk(byte[]? message, CancellationToken token)
        {
            return await ExclusiveAsk(message, null, null, token);
        }

        /// <summary>
        /// Sends a datagram to the connected device and waits for an exclusive answer.        
        /// </summary>
        /// <param name="message">The datagram to be sent.</param>
        /// <param name="timeout">The maximum Time span for the operation.</param>
        public async Task<byte[]?> ExclusiveAsk(byte[]? message, TimeSpan timeout)
        {
            return await ExclusiveAsk(message, null, null, timeout);
        }

        /// <summary>
        /// Sends a datagram to the connected device and waits for an exclusive answer matching a filter.
        /// </summary>
        /// <param name="message">The datagram to be sent.</param>
        /// <param name="filter">A function to filter the Received datagrams.</param>
        /// <returns></returns>
        public virtual async Task<byte[]> ExclusiveAsk(byte[] message, Func<byte[], bool>? filter)
        {
            return await ExclusiveAsk(message, filter, null, CancellationToken.None);
        }

        /// <summary>
        /// Sends a datagram to the connected device and waits for an exclusive answer matching a filter.    
        /// </summary>
        /// <param name="message">The datagram to be sent.</param>
        /// <param name="filter">A function to filter the Received datagrams.</param>
        /// <param name="token">A cancellation token to cancel the operation.</param>
        /// <returns></returns>
        public virtual async Task<byte[]> ExclusiveAsk(byte[] message, Func<byte[], bool>? filter, CancellationToken token)
        {
            return await ExclusiveAsk(message, filter, null, token);
        }

        /// <summary>
        /// Sends a datagram to the connected device and waits for an exclusive answer matching a filter.
        /// </summary>
        /// <param name="message">The datagram to be sent.</param>
        /// <param name="filter">A function to filter the Received datagrams.</param>
        /// <param name="timeout">The maximum Time span for the operation.</param>
        public virtual async Task<byte[]> ExclusiveAsk(byte[] message, Func<byte[], bool>? filter, TimeSpan timeout)
        {
            return await ExclusiveAsk(message, filter, null, timeout);
        }

        /// <summary>
        /// Sends a datagram to the connected device and waits for an exclusive answer matching a filter.
        /// </summary>
        /// <param name="message">The datagram to be sent.</param>
        /// <param name="filter">A function to filter the datagrams.</param>
        /// <param name="drop">A function to filter the datagrams that must be dropped before send.</param>
        /// <returns></returns>
        public virtual async Task<byte[]> ExclusiveAsk(byte[] message, Func<byte[], bool>? filter, Func<byte[], bool>? drop)
        {
            return await ExclusiveAsk(message, filter, drop, CancellationToken.None);
        }

        /// <summary>
        /// Sends a datagram to the connected device and waits for an exclusive answer matching a filter with a timeout 
        /// and providing a cancellation token.
        /// </summary>
        /// <param name="message">The datagram to be sent.</param>
        /// <param name="filter">A function to filter the datagrams.</param>
        /// <param name="drop">A function to filter the datagrams that must be dropped before send.</param>
        /// <param name="token">A cancellation token to cancel the operation.</param>
        /// <returns></returns>
        public virtual async Task<byte[]> ExclusiveAsk(byte[] message, Func<byte[], bool>? filter, Func<byte[], bool>? drop, CancellationToken token)
        {
            object monitor = new object();
            byte[]? result = null;
            Exception? exception = null;

            using var filter_done = new SemaphoreSlim(0);
            {
                await Sync_Lock.WaitAsync(token); // one exclusive operation at a time.
                try
                {
                    await Buffer_Lock.WaitAsync(token); // do not send data while processing a received frame.                
                    try
                    {
                        // Install filter for exclusive receiving
                        ReceivedSync += Filter;

                        // Send data; a message that is not sent gets no answer
                        if (!await Send(message, token)) throw new InvalidOperationException("The message was not sent.");
                    }
                    catch (Exception ex)
                    {
                        try { ReceivedSync -= Filter; } catch { }
                        exception = ex;
                    }
                    finally
                    {
                        Buffer_Lock.Release();
                    }

                    if(exception == null)
                        try { await filter_done.WaitAsync(token); }
                        finally { try { ReceivedSync -= Filter; } catch { } }
                }
                finally
                {
                    Sync_Lock.Release();
                }
            }
            
            return result ?? throw exception;
                      
            #region Received Event Implementation

            void Filter(DateTime date, byte[] msg)
            {
                lock (monitor)
                {
                    try
                    {
                        if (result != null || exception != null ||
                            token.IsCancellationRequested)
                        {
                            InvokeReceived(date, msg);
                        }
                        else
                        if (filter?.Invoke(msg) ?? true)
                        {
                            result = msg;
                            filter_done.Release();
                        }
                        else
                        if (token.IsCancellationRequested)
                        {
                            /* Do not call Received event */
                        }
                        else
                        if (drop?.Invoke(msg) ?? false)
                        {
                            /* Do not call Received event */
                        }
                        else
                        {
                            InvokeReceived(date, msg);
                        }
                    }
                    catch (Exception ex)
                    {
                        if(exception == null) exception = ex;
                        filter_done.Release();
                        InvokeReceived(date, msg);
                    }
                }
            }
            #endregion
        }

        /// <summary>
        /// Sends a datagram to the connected device and waits for an exclusive answer matching a filter with a timeout.
        /// </summary>
        /// <param name="message">The datagram to be sent.</param>
        /// <param name="filter">A function to filter the datagrams.</param>
        /// <param name="drop">A function to filter the datagrams that must be dropped before send.</param>
        /// <param name="timeout">The maximum Time span for the operation.</param>
        /// <returns></returns>
        /// <exception cref="TimeoutException"></exception>
        public virtual async Task<byte[]> ExclusiveAsk(byte[] message, Func<byte[], bool>? filter, Func<byte[], bool>? drop, TimeSpan timeout)
        {
            try
            {
                using (CancellationTokenSource cts = new CancellationTokenSource(timeout))
                {
                    return await ExclusiveAsk(message, filter, drop, cts.Token);
                }
            }
            catch (OperationCanceledException)
            {
                throw new TimeoutException();
            }
        }

        /// <summary>
        /// Raised when a Frame is received from the connected device when ask operation is ongoing.
        /// </summary>
        /// <remarks>Action-arguments are (time, frame)</remarks>
        public virtual event Action<DateTime, byte[]> ReceivedSync;

        #endregion

        #region Frame Validation

        /// <summary>
        /// Gets or sets the frame validation method.
        /// </summary>
        /// <remarks> This method is thread-safe and notifies property changed, if value is updated. </remarks>
        public virtual DatagramValidation Validation
        {
            get => validation?? new DatagramValidation(DefaultValidation);
            set
            {
                if ( (validation?.Equals(value) ?? value == null ) ) return;
                
                Buffer_Lock.Wait();
                validation = value;
                Buffer_Lock.Release();                                
                NotifyChange();
            }
        }
        /// <summary>
        /// Default validation algorithm (CRLF based).
        /// </summary>
        /// <param name="buffer">Buffer to be validated.</param>
        /// <param name="start">the start of a frame within the buffer, if frame exists.</param>
        /// <param name="count">The length of the frame, if frame exists.</param>
        /// <returns></returns>
        public virtual bool DefaultValidation(List<byte> buffer, out int start, out int count)
        {
            int data_lenght = buffer.Count();
            count = 0;
            start = 0;

            while (count < data_lenght - 1 && 
                (buffer[count] != '\r' || buffer[count + 1] != '\n'))
                count++;
            if (count < data_lenght - 1)
            {
                count += 2;
                return true;
            }
            else return false;

        }

        DatagramValidation? validation = null;

        #endregion

        #region Datagram Processing (Frame detection & Trash collecting)

        /// <summary>
        /// Report data received from the communications layer.
        /// </summary>
        /// <param name="data">Data bytes received.</param>        
        public virtual async void ReportReceivedData(byte[] data)
        {
            if (data?.Length > 0)
            {                
                try
                {
                    await Buffer_Lock.WaitAsync();                    
                    try
                    {
                        DateTime nowt = DateTime.Now;
                        if (buffer.Count + data.Length > MAX_BUFFER_SIZE)
                        {
                            if (data.Length >= MAX_BUFFER_SIZE)
                            {

                                InvokeTrash(DateTime.Now, buffer.ToArray());
                                buffer.Clear();
                                InvokeTrash(DateTime.Now, data.Take(data.Length - MAX_BUFFER_SIZE).ToArray());
                                data = data.Skip(data.Length - MAX_BUFFER_SIZE).ToArray();
                            }
                            else
                            {
                                int skip = buffer.Count + data.Length - MAX_BUFFER_SIZE;
                                InvokeTrash(DateTime.Now, buffer.Take(skip).ToArray());
                                buffer.RemoveRange(0, skip);
                            }
                        }
                        buffer.AddRange(data);
                        LastTimeActivity = DateTime.Now;

                        int start = 0;
                        int count = buffer.Count();

                        while (count > 0 && Validation(buffer, out start, out count))
                        {
                            if (start < 0 || start >= buffer.Count())
                                throw new ArgumentOutOfRangeException("start", start, $"Valid range: 0 - {buffer.Count()}.");
                            if (count <= 0 || start + count > buffer.Count())
                                throw new ArgumentOutOfRangeException("count", count, $"Valid range: 1 - {buffer.Count() - start}.");

                            if (start > 0)
                            {
                                InvokeTrash(DateTime.Now, buffer.Take(start).ToArray());
                                buffer.RemoveRange(0, start);
                                start = 0;
                            }
                            ReportNewFrame(nowt, buffer.Take(count).ToArray());
                            buffer.RemoveRange(0, count);
                            count = buffer.Count();
                        }
                    }
                    finally
                    {
                        Buffer_Lock.Release();
                    }                    
                }
                catch (ObjectDisposedException)
                {
                    // May happen on close, ignore this kind of exception
                }                
            }            
        }

        /// <summary>
        /// Report a very new Frame found by a ReportReceivedData
        /// </summary>
        /// <param name="time">Time of datagram reception.</param>
        /// <param name="frame">Frame bytes to report.</param>
        /// <remarks> If an ExclusiveAsk is ongoing, it has priority in frame distpatching.</remarks>
        public virtual void ReportNewFrame(DateTime time, byte[] frame) 
        {
            LastTimeFrameReceived = time;
            if (ReceivedSync != null) InvokeSyncReceived(time, frame); else InvokeReceived(time, frame);
        }

        /// <summary>
        /// Invoke Asynchronous Received Frame listeners.
        /// </summary>
        /// <param name="time">Time of datagram reception.</param>
        /// <param name="frame">Frame bytes to report.</param>
        /// <remarks> NOTE errors in listeners are not propagated, since a Received listener makes no guaranties to be invoked.</remarks>
        public virtual void InvokeReceived(DateTime time, byte[] frame) 
        { 
            try { Received?.Invoke(time, frame); } catch { } 
        }

        /// <summary>
        /// Invoke Synchronous Received Frame listeners.
        /// </summary>
        /// <param name="time">Time of datagram reception.</param>
        /// <param name="data">Datagram bytes to report.</param>
        /// <remarks> NOTE errors in listeners are not propagated, since a Received listener makes no guaranties to be invoked.</remarks>
        public virtual void InvokeSyncReceived(DateTime time, byte[] data) 
        { 
            try { ReceivedSync?.Invoke(time, data); } catch { } 
        }

        /// <summary>
        /// Invoke Trash listeners
        /// </summary>
        /// <param name="time">Time of trash collect.</param>
        /// <param name="data">Trashed bytes to report.</param>
        /// <remarks> NOTE errors in listeners are not propagated, since a listener makes no guaranties to be invoked.</remarks>
        public virtual void InvokeTrash(DateTime time, byte[] data) 
        { 
            try { Trash?.Invoke(time, data); } catch { } 
        }

        private DateTime lasttimeactivity = DateTime.Now; //DateTime of last send or receive activity.
        private DateTime lasttimeframereceived = DateTime.Now; //DateTime of last frame reception.
        private List<byte> buffer = new List<byte>(); //Buffer for processing of received data.
        #endregion
    }
}
