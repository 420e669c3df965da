using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Threading; 
using System.Text; // I learned that this is used for encoding/decoding strings, and so conversing with the ASCII format.

namespace TELVATIX
{
public unsafe partial class usbHidCommunication : IDisposable
{
    public bool deviceAttached = false;
    public bool deviceAttachedButBroken = false;

    public enum eWorkerThreadState
    {
        idle ,
        write ,
        read ,
        writeRead
    }
    /// <summary>
    /// -1 is INVALID_HANDLE_VALUE, meaning no handle is open yet.
    /// </summary>
    public void* WriteHandle = (void*)(-1) ;
    public void* ReadHandle = (void*)(-1) ;
    /// <summary>
    /// Each buffer holds one 65-byte report, and every block copy in this class moves exactly 65
    /// bytes.
    /// </summary>
    public byte[] outputBuffer = new byte[ 65 ];
    public byte[] inputBuffer = new byte[ 65 ];
    public Thread the_usbWorkerThread ;
    public eWorkerThreadState workerThreadState = eWorkerThreadState.idle;   //initialises the state machine to idle

    /// Constructor and initialisation of variables.
    public usbHidCommunication( )
    {
        deviceAttached = false;  //indicates that the USB is not connected
        deviceAttachedButBroken = false;

        WriteHandle = (void*)(-1);
        ReadHandle = (void*)(-1);



        // Initialising the buffers to 0xFF could be helpful when debugging. I do not do this for the input buffer because real data will be writen there eventually.

        for (short i = 0;  i < 65;  i++)
        {
            outputBuffer[i] = 0xFF;
        }

        workerThreadState = eWorkerThreadState.idle;

    }

    /// The detach() function detaches the USB device.
    void detach()
    {
        detachUsbDevice();
    }

    /// Handles WM_DEVICECHANGE messages and looks for the device again.
    /// DBT_DEVICEARRIVAL		0x8000		A device or piece of media has been inserted and is now available.
    /// DBT_DEVICEREMOVEPENDING	0x8003		A device or piece of media is about to be removed.
    /// DBT_DEVICEREMOVECOMPLETE	0x8004		A device or piece of media has been removed.
    /// DBT_CONFIGCHANGED		0x0018		The current configuration has changed.
    public void handleDeviceChangeMessages(ref Message m)
    {

        switch (m.Msg)
        {
            case WM_DEVICECHANGE:              //0x219
               switch ( m.WParam.ToInt32())
               {
                    case 0x8000:    //DBT_DEVICEARRIVAL
                    case 0x8003:    //DBT_DEVICEREMOVEPENDING
                    case 0x8004:    //DBT_DEVICEREMOVECOMPLETE
                    case 0x18:      //DBT_CONFIGCHANGED

                        // deviceAttached must be read only after findDevice, since the scan sets
                        // it. All four events cause a full rescan, removal included.
                        findDevice();           /// This function will reset deviceAttached.
                        bool s_deviceAttached = deviceAttached;
                        Module1.ConnectedUSB = s_deviceAttached;
                        if (s_deviceAttached == true)
                        {
                            // When UCRstatus is 10 it is left unchanged and USBInitPending is set instead.
                            // Both branches set C to 1.
                            if (Module1.UCRstatus != 10)
                            {
                                Module1.UCRstatus = 1;  // we have a connected USB
                            }
                            else
                            {
                                Module1.USBInitPending = true;  // the worker thread will complete the initialisation
                            }
                            Module1.Reconnect = 1;  //Ensure reconnect

                        }  //deviceAttached
                        else
                        { //!deviceAttached
                            if (Module1.UCRstatus != 10)
                            {
                                Module1.UCRstatus = 0;  // we have no connected USB
                            }
                            else
                            {
                                Module1.USBInitPending = true;  // the worker thread will complete the initialisation
                            }
                            Module1.Reconnect = 1;  //Ensure reconnect
                        } //!deviceAttached
                        break;
                }  //switch( m.WParam.ToInt32)
                break;
            }  //switch( m.Msg )
    }

    //members -------------------------------------------------------

    /// WriteUSB and ReadUSB are top level functions blocking the caller (write, writeRead, read)
    /// if the USB is busy the calling fails.
    /// this way no two copies of WorkerThread0 can have different output in the output buffer at the same time.
    [return: MarshalAs( UnmanagedType.U1 )]public bool WriteUSB( byte *Data)
    {
        if (deviceAttached == false) 
        {
            return false ;
        } //endif


        if (waitForTheWorkerThreadToBeIdle() == true)  // This function calls detachBrokenUsbDevice  at 29/7/14
        {
            // workerThreadState is warranted to be idle at this stage so there is no need to test or wait.
            // Copy output data  Copying of output data is in the order in which the devices are attached.
            for ( int i = 0; i < 65; i++)
            {
               // Data must point to at least 65 readable bytes. The first wait ensures the worker
               // is not sending outputBuffer while it is overwritten.
               outputBuffer[i] = Data[i];
            }  //endfor

            workerThreadState = eWorkerThreadState.write ;


            // The second wait makes true mean the worker has finished the write, not just that it
            // was queued. A stall restart here returns false even though the data was already
            // copied.
            if (waitForTheWorkerThreadToBeIdle() == false)
            {
                return false;
            }
            else 
            {
                return true;
            }
        } //endif Idle

        return false;

    }  //endfunction


    [return: MarshalAs( UnmanagedType.U1 )]public bool ReadUSB( byte *Data)
    {
        if (deviceAttached == false)
        {
            return false;
        } //endif

        if (waitForTheWorkerThreadToBeIdle() == true) 
        {
             
            workerThreadState = eWorkerThreadState.read  ;


            // inputBuffer is copied only once the worker is idle again, so the caller never sees a
            // half-filled report. Data must have room for 65 bytes.
            if (waitForTheWorkerThreadToBeIdle() == true) 
            {

                //// This data copy could be done in the worker thread but there is a chance that the data would be changed abruptly. The WriteUSB function waits for the worker thread to become idle but this function does not. There would be issues if ReadUSB and WriteUSB are interleaved.
                for ( int i = 0; i < 65; i++)
                {
                    Data[i] = inputBuffer[i];
                }  //endfor

                return true;

            }  //endif  Idle

            else
            {
                return false;
            } //endelse

        } // endif

        else
        {
            return false ;
        } // endelse

    }  //endfunction





    [return: MarshalAs( UnmanagedType.U1 )]public bool isDeviceAttached()
    {
        return deviceAttached;
    }

    [return: MarshalAs( UnmanagedType.U1 )]public bool isDeviceBroken() 
    {
        return deviceAttachedButBroken;
    }

    [return: MarshalAs( UnmanagedType.U1 )] bool waitForTheWorkerThreadToBeIdle()
    {
        int attempt = 0;                    // There are 300 attempts with 2 msec sleep interval

        if (workerThreadState != eWorkerThreadState.idle)
        {
            // Polling costs at most 300 × 2 ms, about 600 ms plus scheduler delay. If the state is
            // already idle, the method returns true with no sleep.
            while (attempt < 300)
            {
                Module1.Sleep(2);

                attempt++;
                if(workerThreadState == eWorkerThreadState.idle )
                {
                    break;
                }
            }
        }
          



        /// The device is broken so it cannot be used anymore.
        /// The worker thread is aborted and a fresh one is started.
        if (workerThreadState != eWorkerThreadState.idle && attempt >= 298 )
        {
            // Reached only while the state is still busy after all 300 polls, because any earlier
            // break leaves it idle. The bound of 298 therefore acts like 300.
            deviceAttached = false;
            Module1.ConnectedUSB = false;


            // This outright kills the work thread in a non-safe manner.
            // It will have to be restarted for a genuine connection to be created.
            the_usbWorkerThread.Abort();
            workerThreadState = eWorkerThreadState.idle;


            // Start a fresh thread
            the_usbWorkerThread = new Thread(usbWorkerThread);
            the_usbWorkerThread.Start();
            // The connection is reported as up again at once, yet this call still returns false,
            // so the request that was waiting counts as failed.
            deviceAttached = true;
           

            Module1.ConnectedUSB = true;
            return false;

        } //if attempt>
        else
        {
            return true;
        } //endelse

    }


            [return: MarshalAs( UnmanagedType.U1 )] public bool sendUsbCommandWriteOnly()
            {

                if (deviceAttached == false) 
                {
                    return false ;
                } //endif

                if (waitForTheWorkerThreadToBeIdle()==true )
                {
                    // Unlike WriteUSB, this returns as soon as the request is queued, so true does
                    // not mean the transfer finished. Nothing is copied here, so outputBuffer must
                    // already hold the report.
                    workerThreadState = eWorkerThreadState.write;

                    return true;
                } //endif Idle
                else 
                {
                    return false  ;
                } //endelse



            }  //endfunction


            [return: MarshalAs( UnmanagedType.U1 )] public bool sendUsbCommandWriteRead()
            {       

                if (deviceAttached == false) 
                {
                    return false ;
                } //endif
                if (waitForTheWorkerThreadToBeIdle()==true )
                {
                    // The reply arrives in inputBuffer later. readFromTheInputBuffer waits for
                    // idle before it returns a byte.
                    workerThreadState = eWorkerThreadState.writeRead;

                    return true;
                } //endif Idle
                else 
                {
                    return false  ;
                } //endelse
            
            }  //endfunction



            [return: MarshalAs( UnmanagedType.U1 )]public bool writeToTheOutputBuffer(short byteNumber, byte value )
            {
        
                // Only indices 2 to 64 can be set, and bytes 0 and 1 are left as they are. Nothing
                // is written for an index outside that range.
                if (byteNumber < 2 )
                {  
                    return false  ;
                }  //erndif

                if (byteNumber > 64 )
                {  
                    return false  ;
                }  //erndif

                // The result of the wait is ignored, so the byte is still stored after a stall
                // restart.
                waitForTheWorkerThreadToBeIdle();

                outputBuffer[byteNumber]=value;
                return true;
            }




      public byte readFromTheInputBuffer(short byteNumber)
        {
                // An out-of-range index gives 0xFF, which cannot be told apart from a real 0xFF
                // data byte.
                if (byteNumber < 2 )
                    { 
                      return 0xFF  ;
                } //erndif

                if (byteNumber > 64 )
                {  
                    return 0xFF  ; 
                }  //erndif

                waitForTheWorkerThreadToBeIdle();

                return inputBuffer[byteNumber];

        }  //readFromTheInputBuffer

    public void detachBrokenUsbDevice()
    {
            bool detach_broken_device = true ;


             // only detach the device once.
            if (deviceAttached == detach_broken_device )
            {
                if (workerThreadState != eWorkerThreadState.idle)
                {
                    // Pending transfers on both handles are cancelled before the thread is aborted
                    // and the handles are closed.
                    Module1.CancelIo (WriteHandle);
                    Module1.CancelIo(ReadHandle);
                    workerThreadState = eWorkerThreadState.idle;
                }
                deviceAttached = false;
                deviceAttachedButBroken = true;

                // the_usbWorkerThread must not be null whenever deviceAttached is true, or Abort
                // throws here.
                the_usbWorkerThread.Abort();
                Module1.CloseHandle (WriteHandle) ;
                Module1.CloseHandle (ReadHandle) ;
                Module1.ConnectedUSB = false;
                if (Module1.UCRstatus != 10)
                {
                    Module1.UCRstatus = 0; //we have no connected USB or we are not yet initialised
                }
                else
                {
                    Module1.USBInitPending = true;    // the worker thread will complete the initialisation

                }
                Module1.Reconnect = 1;  //Ensure reconnect
            }  //endif

    }

    public void detachUsbDevice()
    {
            
            bool detach_broken_device = true ;

            // only detach the device once.
            if (deviceAttached == detach_broken_device )
            {


                if (workerThreadState != eWorkerThreadState.idle)
                {
                    Module1.CancelIo (WriteHandle);
                    Module1.CancelIo(ReadHandle);

                    workerThreadState = eWorkerThreadState.idle;
                }

                deviceAttached = false ;
                deviceAttachedButBroken = false;


                the_usbWorkerThread.Abort()  ;

                Module1.CloseHandle (WriteHandle) ;
                Module1.CloseHandle (ReadHandle) ;


                Module1.ConnectedUSB = false;
            }
    }  //endfunction








    #region Explicit IDisposable implementation
    /// <summary>
    /// With disposing false nothing is released. detachUsbDevice does nothing when no device is
    /// attached, so repeated Dispose calls do nothing further.
    /// </summary>
    protected virtual void Dispose([ MarshalAs( UnmanagedType.U1 )] bool  disposing )
    {
        // Protected implementation of Dispose pattern.
        // Calling System.GC.SuppressFinalize(Object) will remove the specified object from the finalization queue and prevent
        // the Finalize method from being called (Finalize need not run because unused resources have already
        // been released by the Disposemethod).

        if (disposing) 
        {
            // Free managed resources if explicit call
           detachUsbDevice();
        }
    }






    
    
    /// Implement IDisposable.
    /// Do not make this method virtual.
    /// A derived class should not be able to override this method.
    public void Dispose() 
    {
       Dispose(true);  //Since it is called explicitly I guess it is true
        
        // This call removes the object from the finalization queue
        // because the cleanup has already been done in the above lines of code.
        System.GC.SuppressFinalize(this);  // This line stops the cleanup operation because it has already been done manually.

    }

    #endregion

  }  //end

} // end namespace
