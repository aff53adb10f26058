/*
 * Exposes native service objects through static helpers that read and write their fields at fixed
 * byte offsets, so every offset here must match the native layout exactly. String lists are
 * cleared, resized and appended through native string-array routines, and several readiness flags
 * are polled in sleep loops until another thread sets them. Directory watchers are driven by
 * posting a command code to an I/O completion port, with the OVERLAPPED block embedded in the
 * watch record, and then waiting on that record's event. Schedule dates and clock readings are
 * packed into decimal numbers, and byte counts are formatted for display.
 */
using System;
using System.Runtime.InteropServices;

/// <summary>
/// Managed helpers over the service's native backup, scheduler and watcher objects.
/// </summary>
internal unsafe partial class Module1
{
    /// <summary>
    /// Byte offsets and sizes inside the native records; changing any of them misreads or
    /// overwrites neighbouring fields.
    /// </summary>
    private const int StringArraySizeOffset = 8;
    private const int FileAttributeDirectory = 16;
    private const int FieldInfoSize = 268;
    private const int FieldInfoTypeOffset = 260;
    private const int FieldInfoFlagOffset = 264;
    private const int WatchHandleOffset = 8;
    /// <summary>
    /// The watch record holds the handle at 8, an OVERLAPPED at 4128, an event handle at 4156 and a
    /// command code at 4164.
    /// </summary>
    private const int WatchOverlappedOffset = 4128;
    private const int WatchEventOffset = 4156;
    private const int WatchCommandOffset = 4164;
    private const int ScheduleDateOffset = 36;

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    internal static extern void MoveStringArray(CStringArray* p0, CStringArray* p1);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    internal static extern void ResizeStringArray(CStringArray* p0, int p1, int p2);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    internal static extern void SetStringAtGrow(CStringArray* p0, int p1, NativeValue* p2);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    internal static extern char* GetStringBuffer(AtlStringBuffer* p0);

    [DllImport("KERNEL32.dll", SetLastError = true)]
    internal static extern void Sleep(uint dwMilliseconds);

    [DllImport("KERNEL32.dll", SetLastError = true)]
    internal static extern uint WaitForSingleObject(void* hHandle, uint dwMilliseconds);

    [DllImport("KERNEL32.dll", SetLastError = true)]
    internal static extern int CloseHandle(void* hObject);

    [DllImport("KERNEL32.dll", SetLastError = true)]
    internal static extern int ResetEvent(void* hEvent);

    [DllImport("KERNEL32.dll", SetLastError = true)]
    internal static extern int PostQueuedCompletionStatus(void* completionPort, uint numberOfBytes, uint completionKey, _OVERLAPPED* overlapped);

    [DllImport("SHLWAPI.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    internal static extern int PathIsDirectoryW(char* pszPath);

    private static int GetStringArraySize(CStringArray* array)
    {
        // The element count is the int stored 8 bytes into the native array object.
        return *(int*)((byte*)array + StringArraySizeOffset);
    }

    private static void CopyStringList(CStringArray* source, CStringArray* strLst)
    {
        // The target is emptied first, so an empty source leaves it empty rather than unchanged.
        ResizeStringArray(strLst, 0, -1);
        int count = GetStringArraySize(source);
        if (count > 0)
        {
            // The target is sized to the source count before the native move runs with the target
            // as its this pointer.
            ResizeStringArray(strLst, count, -1);
            MoveStringArray(strLst, source);
        }
    }

    internal static void ClearArchiveSetList(CADVBackupSets* sets, CStringArray* strLst)
    {
        // The archive, drive and restore lists sit at offsets 8, 28 and 48 of the sets object;
        // each helper copies its list into strLst through CopyStringList.
        CopyStringList((CStringArray*)((byte*)sets + 8), strLst);
    }

    internal static void ClearDriveSetList(CADVBackupSets* sets, CStringArray* strLst)
    {
        CopyStringList((CStringArray*)((byte*)sets + 28), strLst);
    }

    internal static void ClearRestoreSetList(CADVBackupSets* sets, CStringArray* strLst)
    {
        CopyStringList((CStringArray*)((byte*)sets + 48), strLst);
    }

    internal static bool IsQueueEmpty(CArcListQueue* queue)
    {
        // The queue counts as empty when the ints at offsets 4 and 8 are equal.
        return *(int*)((byte*)queue + 4) == *(int*)((byte*)queue + 8);
    }

    internal static int EnqueueArcItem(CArcListQueue* queue, NativeValue* strItem)
    {
        CStringArray* items = (CStringArray*)((byte*)queue + 28);
        // Passing the current size as the index appends at the end, letting the array grow by one.
        SetStringAtGrow(items, GetStringArraySize(items), strItem);
        *((byte*)queue + 12) = 1;
        // The int at offset 0 is the batch limit: once the list holds that many items, it is
        // flushed. With a limit of 3, the third enqueue triggers the flush.
        if (GetStringArraySize(items) >= *(int*)queue)
        {
            FlushArcItems(queue, items);
        }
        // The result is 1 whatever happens in the flush.
        return 1;
    }

    internal static bool WaitForArcItems(CArcListQueue* queue)
    {
        // Polls once per second with no timeout, so this blocks until another thread sets the
        // flag.
        while (*((byte*)queue + 12) == 0)
        {
            Sleep(1000u);
        }
        return true;
    }

    internal static bool WaitForArcItems(CArcListQueue* queue, uint nSleepPeriod)
    {
        // Sleeps at most once, and only when a period is given and no item has been signalled yet;
        // a zero period just reports the flag.
        if (nSleepPeriod > 0u && *((byte*)queue + 12) == 0)
        {
            Sleep(nSleepPeriod);
        }
        return *((byte*)queue + 12) != 0;
    }

    internal static bool IsQueueStopped(CBackupSetQueue* queue)
    {
        // Byte 48 holds the stopped state; SetQueueStopped writes the same byte.
        return *((byte*)queue + 48) != 0;
    }

    internal static void SetQueueStopped(CBackupSetQueue* queue, bool bStatus)
    {
        *(bool*)((byte*)queue + 48) = bStatus;
    }

    internal static bool HasQueuedItems(CBackupSetQueue* queue)
    {
        return *((byte*)queue + 12) != 0;
    }

    internal static bool WaitQueueDrained(CBackupSetQueue* queue)
    {
        // Polls every two seconds until byte 49 is set, so the return value is true whenever the
        // loop ends.
        while (*((byte*)queue + 49) == 0)
        {
            Sleep(2000u);
        }
        return *((byte*)queue + 49) != 0;
    }

    internal static int InitCommonContainer(CCommonContainer* container)
    {
        *(byte*)container = 0;
        *(int*)((byte*)container + 48) = 0;
        // Only the ready byte at offset 0 and the int at offset 48 are reset; WaitCommonReady then
        // blocks until something sets that byte again.
        return 1;
    }

    internal static bool WaitCommonReady(CCommonContainer* container)
    {
        while (*(byte*)container == 0)
        {
            Sleep(1000u);
        }
        return true;
    }

    internal static int SetInputWatcher(CCommonData* data, CIBDirWatcher* ptrInput)
    {
        *(CIBDirWatcher**)((byte*)data + 28) = ptrInput;
        return 1;
    }

    internal static bool IsDataReady(CCommonData* data)
    {
        return *((byte*)data + 44) != 0;
    }

    internal static bool WaitDbReady(CDBContainer* container)
    {
        // When the database is not ready yet, this waits for either its thread-ready byte (offset
        // 1) or the ready byte itself, checking once a second.
        if (*(byte*)container == 0)
        {
            byte* threadReady = (byte*)container + 1;
            while (*threadReady == 0)
            {
                Sleep(1000u);
                if (*(byte*)container != 0)
                {
                    break;
                }
            }
        }
        // The result is true in every case, so callers learn nothing from it; IsDbReady and
        // IsDbThreadReady report the actual states.
        return true;
    }

    internal static bool IsDbReady(CDBContainer* container)
    {
        return *(byte*)container != 0;
    }

    internal static bool IsDbThreadReady(CDBContainer* container)
    {
        return *((byte*)container + 1) != 0;
    }

    /// <summary>
    /// Current local time as a yyyyMMddHHmm number.
    /// </summary>
    internal static long BuildTimestampNow(CDBMasterThread* thread)
    {
        // Reading the clock once keeps every field from the same instant; separate DateTime.Now
        // reads could cross a minute or hour boundary.
        DateTime now = DateTime.Now;
        long stamp = now.Year;
        stamp = stamp * 100L + now.Month;
        stamp = stamp * 100L + now.Day;
        stamp = stamp * 100L + now.Hour;
        stamp = stamp * 100L + now.Minute;
        return stamp;
    }

    internal static long GetSchedulerTime(CDBMasterThread* thread)
    {
        // The configured string becomes a number through Convert.ToInt64, which throws on text
        // that is not an integer.
        return Convert.ToInt64(ConfigurationReaderWriter.ReaderWriter.GetSchTime());
    }

    internal static void SetSchedulerTime(CDBMasterThread* thread, long ntime)
    {
        ConfigurationReaderWriter.ReaderWriter.WriteSchTime(Convert.ToString(ntime));
    }

    internal static int LoadExcludeSetFilter(CExcludeSetFilter* filter)
    {
        CStringArray* paths = (CStringArray*)((byte*)filter + 4);
        // The list at offset 4 is emptied before the XML path-exclude entries are added, so a
        // reload replaces the list instead of appending to it.
        ResizeStringArray(paths, 0, -1);
        XMLProcessor.ExtractPathExcludeList(paths);
        return 1;
    }

    internal static int LoadGenericExcludeSet(CGenericExcludeSet* excludeSet)
    {
        CStringArray* items = (CStringArray*)((byte*)excludeSet + 40);
        // The list at offset 40 is refilled from the XML restore list; ClearGenericExcludeSet
        // empties the same list.
        ResizeStringArray(items, 0, -1);
        XMLProcessor.ExtractRestoreList(items);
        return 1;
    }

    internal static int ClearGenericExcludeSet(CGenericExcludeSet* excludeSet)
    {
        CStringArray* items = (CStringArray*)((byte*)excludeSet + 40);
        if (GetStringArraySize(items) > 0)
        {
            ResizeStringArray(items, 0, -1);
        }
        return 1;
    }

    internal static uint SignalWatcherAndWait(CIBDirWatchInfo* info, void* hCompPort)
    {
        *(int*)((byte*)info + WatchCommandOffset) = 1;
        // Command 1 is posted with the watch record as completion key and its embedded OVERLAPPED,
        // so the port's reader can find the record.
        PostQueuedCompletionStatus(hCompPort, 4u, (uint)info, (_OVERLAPPED*)((byte*)info + WatchOverlappedOffset));
        void* hEvent = *(void**)((byte*)info + WatchEventOffset);
        // A zero return is WAIT_OBJECT_0; timeouts simply repeat the 10-second wait, so this
        // returns only after the event is signalled.
        while (WaitForSingleObject(hEvent, 10000u) != 0u)
        {
        }
        // The event is reset so the next command can wait on it again.
        ResetEvent(hEvent);
        return (uint)Marshal.GetLastWin32Error();
    }

    internal static int CloseWatchHandle(CIBDirWatchInfo* info)
    {
        int result = 1;
        void** handle = (void**)((byte*)info + WatchHandleOffset);
        // -1 is INVALID_HANDLE_VALUE; storing it after closing makes a second call a no-op that
        // returns 1.
        if (*handle != (void*)(-1))
        {
            result = CloseHandle(*handle);
            *handle = (void*)(-1);
        }
        return result;
    }

    internal static void NotifyDirectoryChange(CIBDirWatchInfo* info, NativeValue* strDirectoryName)
    {
    }

    internal static int PostWatcherCommand(CIBDirWatchInfo* info, void* hCompPort)
    {
        *(int*)((byte*)info + WatchCommandOffset) = 2;
        // Posts command 2 with the same key and OVERLAPPED as SignalWatcherAndWait, but without
        // waiting; the nonzero-on-success result of PostQueuedCompletionStatus is returned.
        return PostQueuedCompletionStatus(hCompPort, 4u, (uint)info, (_OVERLAPPED*)((byte*)info + WatchOverlappedOffset));
    }

    internal static int PostWatcherCommandAndWait(CIBDirWatchInfo* info, void* hCompPort)
    {
        // The reply is awaited only after a successful post, because a failed post would leave
        // nothing to answer.
        if (PostWatcherCommand(info, hCompPort) != 0)
        {
            return WaitForWatcherReply(info);
        }
        return 0;
    }

    internal static void SetDrDbCount(IdrDatabase* db, int Count)
    {
        *(int*)((byte*)db + 24) = Count;
    }

    internal static void CloseSingleInstanceHandle(CLimitSingleInstance* instance)
    {
        void** handle = (void**)((byte*)instance + 4);
        // The slot is nulled after closing, so repeated calls do not close the handle twice.
        if (*handle != null)
        {
            CloseHandle(*handle);
            *handle = null;
        }
    }

    private static void AddSyncClientField(CIDrSyncClientDB* db, int nameOffset, int fieldType, int fieldFlag)
    {
        // A 268-byte record is built in unmanaged memory: a name buffer up to offset 260, then the
        // type int and the flag int.
        _fieldinfo* field = (_fieldinfo*)Marshal.AllocHGlobal(FieldInfoSize).ToPointer();
        sbyte* source = (sbyte*)db + nameOffset;
        sbyte* target = (sbyte*)field;
        int i = 0;
        sbyte c;
        // Copies bytes up to and including the NUL terminator with no length check, so the name at
        // nameOffset must fit in 260 bytes.
        do
        {
            c = source[i];
            target[i] = c;
            i++;
        } while (c != 0);
        *(int*)((byte*)field + FieldInfoTypeOffset) = fieldType;
        *(int*)((byte*)field + FieldInfoFlagOffset) = fieldFlag;
        AddDbField((IdrDatabase*)db, field);
        // The record is freed right after AddDbField, so that call must copy whatever it keeps
        // from it.
        Marshal.FreeHGlobal(new IntPtr(field));
    }

    internal static bool InitSyncClientFields(CIDrSyncClientDB* db)
    {
        // The six names sit 32 bytes apart from offset 32; only the first field gets flag 1.
        AddSyncClientField(db, 32, 1, 1);
        AddSyncClientField(db, 64, 1, 0);
        AddSyncClientField(db, 96, 3, 0);
        AddSyncClientField(db, 128, 1, 0);
        AddSyncClientField(db, 160, 3, 0);
        AddSyncClientField(db, 192, 1, 0);
        return true;
    }

    internal static bool InitSyncClientDb(CIDrSyncClientDB* db)
    {
        return InitSyncClientFields(db);
    }

    internal static long GetPathSize(CIDrUtils* utils, NativeValue* strPath)
    {
        // PathIsDirectoryW returns FILE_ATTRIBUTE_DIRECTORY (16) for a directory, so anything
        // else, including a missing path, goes to the single-file size.
        if (PathIsDirectoryW(GetStringBuffer((AtlStringBuffer*)strPath)) == FileAttributeDirectory)
        {
            return GetDirectorySize(utils, strPath);
        }
        return GetSingleFileSize(utils, strPath);
    }

    internal static CNotificationSender* InitNotificationSender(CNotificationSender* sender)
    {
        *(void**)sender = null;
        OpenNotificationSender(sender);
        return sender;
    }

    internal static void ReleaseNotificationSender(CNotificationSender* sender)
    {
        if (*(void**)sender != null)
        {
            CloseNotificationSender(sender);
        }
    }

    internal static CPreferencesUpdater* InitPreferencesUpdater(CPreferencesUpdater* updater)
    {
        *(CGenericExcludeSet**)((byte*)updater + 4) = null;
        *(byte*)updater = 0;
        *((byte*)updater + 1) = 0;
        *((byte*)updater + 8) = 0;
        return updater;
    }

    internal static void SetPreferencesExcludeSet(CPreferencesUpdater* updater, CGenericExcludeSet* ptr)
    {
        *(CGenericExcludeSet**)((byte*)updater + 4) = ptr;
    }

    internal static void ApplyExcludeSetFilter(CPreferencesUpdater* updater)
    {
        CGenericExcludeSet* excludeSet = *(CGenericExcludeSet**)((byte*)updater + 4);
        if (excludeSet != null)
        {
            // The set is refreshed before it is applied; ReloadExcludeSet instead rebuilds it from
            // the XML restore list.
            RefreshGenericExcludeSet(excludeSet);
            ApplyGenericExcludeSet(excludeSet);
        }
    }

    internal static void ReloadExcludeSet(CPreferencesUpdater* updater)
    {
        CGenericExcludeSet* excludeSet = *(CGenericExcludeSet**)((byte*)updater + 4);
        if (excludeSet != null)
        {
            LoadGenericExcludeSet(excludeSet);
            ApplyGenericExcludeSet(excludeSet);
        }
    }

    internal static bool IsPreferencesUpdated(CPreferencesUpdater* updater)
    {
        return *(byte*)updater != 0;
    }

    internal static bool WaitPreferencesUpdated(CPreferencesUpdater* updater)
    {
        // This waits while the flag is set, the opposite of IsPreferencesUpdated, so it returns
        // once another thread clears the flag.
        while (*(byte*)updater != 0)
        {
            Sleep(2000u);
        }
        return true;
    }

    internal static void RunPreferencesUpdate(CPreferencesUpdater* updater)
    {
        SetQueueRefresh(GetBackupSetQueue(), true);
    }

    /// <summary>
    /// Formats a byte count as Bytes, KB, MB or GB rounded to two decimals.
    /// </summary>
    internal static string GetFileSize(double byteCount)
    {
        // Zero and negative counts keep this default.
        string size = "0 Bytes";
        // Each threshold is inclusive, so exactly 1024 becomes "1 KB". For example, 1536 fails the
        // GB and MB tests and gives 1536 / 1024 = 1.5, shown as "1.5 KB".
        if (byteCount >= 1073741824d)
        {
            size = Math.Round(byteCount / 1073741824d, 2) + " GB";
        }
        else if (byteCount >= 1048576d)
        {
            size = Math.Round(byteCount / 1048576d, 2) + " MB";
        }
        else if (byteCount >= 1024d)
        {
            size = Math.Round(byteCount / 1024d, 2) + " KB";
        }
        else if (byteCount > 0d && byteCount < 1024d)
        {
            size = Math.Round(byteCount, 2) + " Bytes";
        }
        return size;
    }

    internal static CRTBackupSetInfo* InitBackupSetInfo(CRTBackupSetInfo* info)
    {
        long* values = (long*)info;
        // Clears the first 48 bytes as six longs, including the start at offset 0 and the end at
        // offset 8 that the getters below read.
        for (int i = 0; i < 6; i++)
        {
            values[i] = 0L;
        }
        InitBackupSetInfoText(info);
        return info;
    }

    internal static long GetBackupSetStart(CRTBackupSetInfo* info)
    {
        return *(long*)info;
    }

    internal static long GetBackupSetEnd(CRTBackupSetInfo* info)
    {
        return *(long*)((byte*)info + 8);
    }

    /// <summary>
    /// Combines year, month, day, hour, minute and second into a yyyyMMddHHmmss number.
    /// </summary>
    internal static long ToSchedulerTicks(_SchDate* date)
    {
        int* parts = (int*)date;
        long ticks = parts[0];
        for (int i = 1; i < 6; i++)
        {
            // Each field takes two decimal digits, so the parts 1, 2, 3, 4, 5, 6 give 10203040506.
            ticks = ticks * 100L + parts[i];
        }
        return ticks;
    }

    internal static long ComputeTimeUntil(CScheduler* scheduler, long nCurtime)
    {
        // Returns -1 when the enabled byte at offset 31 is clear or the stored year is zero or
        // negative.
        if (*((byte*)scheduler + 31) == 0)
        {
            return -1L;
        }
        _SchDate* date = (_SchDate*)((byte*)scheduler + ScheduleDateOffset);
        if (*(int*)date <= 0)
        {
            return -1L;
        }
        // This is the difference of two packed decimal numbers, not a count of seconds.
        return nCurtime - ToSchedulerTicks(date);
    }

    internal static string FormatScheduleTime(CScheduler* scheduler)
    {
        int* parts = (int*)((byte*)scheduler + ScheduleDateOffset);
        string time = string.Format("{0}", parts[0]);
        for (int i = 1; i < 6; i++)
        {
            // Fields below 10 get a leading zero, so 1, 2, 3, 4, 5, 6 formats as
            // "1:02:03:04:05:06"; the first field is never padded.
            if (parts[i] < 10)
            {
                time = string.Format("{0}:0{1}", time, parts[i]);
            }
            else
            {
                time = string.Format("{0}:{1}", time, parts[i]);
            }
        }
        return time;
    }

    internal static bool EnqueueString(CStringQueue* queue, NativeValue* strItem)
    {
        // The queue object itself is treated as the string array, and each item is appended at its
        // end.
        CStringArray* items = (CStringArray*)queue;
        SetStringAtGrow(items, GetStringArraySize(items), strItem);
        return true;
    }

    internal static CTTBackupThread* InitBackupThread(CTTBackupThread* thread)
    {
        *(byte*)thread = 0;
        *(int*)((byte*)thread + 4) = 0;
        *(int*)((byte*)thread + 8) = 0;
        return thread;
    }
}
