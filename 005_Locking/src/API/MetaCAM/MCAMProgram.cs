/*
 * Answers one licensing query for a running MetaCAM process and returns the answer masked so that
 * only a holder of the shared salt can read it. Run returns 0 unless a MetaCAM process exists and
 * the FLockingSalt variable holds a nonzero hex number. It then reads the optional output mapping
 * name, license DB path and client version before calling Process. Process splits the salt into
 * two keys: one unmasks the numeric command argument, the other masks the reply. In between it
 * binds a Lock to a local file or a server and dispatches the command, and Init also writes a text
 * status line into a shared memory-mapped file.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using Locking.UI;

namespace Locking.API.MetaCAM
{
    public static class MCAMProgram
    {
        /// <summary>
        /// Command codes as they look after unmasking; LockIDHi is one above LockIDLo, which the
        /// LockID case uses as an array index, and any value matching no case is handled as a
        /// capability bit number.
        /// </summary>
        private enum ECmd
        {
            Init = 0xA248,
            Init2 = 0xA247,
            IsValid = 0xA246,
            LockIDHi = 0xA245,
            LockIDLo = 0xA244,
            CapsHi = 0xA243,
            CapsLo = 0xA242,
            ShutDown = 0xA241,
            ShowUI = 0xA240,
            Bogus = 1,
        }

        /// <summary>
        /// Shared by the salt parse and the serial-token parse, so both read hexadecimal digits
        /// whatever the current culture.
        /// </summary>
        private static readonly NumberStyles Hex = NumberStyles.HexNumber;
        private static readonly IFormatProvider Inv = CultureInfo.InvariantCulture.NumberFormat;

        /// <summary>
        /// Set in Process; the Init case uses it to see whether the license file exists before
        /// offering registration.
        /// </summary>
        private static LockFile sLicFile;
        private static string sOutFile;
        private const int MCAM = 0;

        /// <summary>
        /// Defaults to 1; version 2 or higher adds the session ID as a fifth field of the Init
        /// output line.
        /// </summary>
        private static int MCAMClientVersion = 1;

        public static int Run(string[] args)
        {                        
            // Without a running process named MetaCAM, nothing is done and 0 is returned.
            var MCAM_processes = System.Diagnostics.Process.GetProcessesByName("MetaCAM");
            if ( ( MCAM_processes == null ) || MCAM_processes.Length == 0 )
            {
                return 0;
            }

            var envrammet = Environment.GetEnvironmentVariable("FLockingSalt", EnvironmentVariableTarget.Process);                       
            // A missing, non-hex or zero salt also returns 0, because a zero salt would give zero
            // keys.
            if( !ulong.TryParse(envrammet, Hex, Inv, out var sign ) )
            {                
                return 0;
            }
            if (sign == 0)
            {
                return 0;
            }

            // Name of an existing memory-mapped file that receives the Init status line; null or
            // empty means no output is written.
            sOutFile = Environment.GetEnvironmentVariable("LicOutFile", EnvironmentVariableTarget.Process);

            string DB = Environment.GetEnvironmentVariable("LicDBFile", EnvironmentVariableTarget.Process);

            // A blank or non-numeric value keeps the default client version of 1.
            string tmp = Environment.GetEnvironmentVariable("MCAMClientVersion", EnvironmentVariableTarget.Process);
            if( !tmp.IsBlank() )
            {
                if( int.TryParse( tmp, out var v ))
                {
                    MCAMClientVersion = v;
                }
            }

            if( !String.IsNullOrEmpty(DB) )
            {
                // A relative DB path is resolved against the current directory.
                DB = Path.GetFullPath(DB);
            }               

            try
            {
                
                var ret = Process(args, sign, DB );
                return ret;
                

            } catch( Exception ex)
            {
                // Any exception from Process is passed to Log, and Run then returns an unmasked 0.
                Log( ex.Message);
            }
            
            return 0;
        }

        static void Log( string msg )
        {
        }

        private static int Process(string[] args, ulong sign, string strDB)
        {
            // With no arguments the reply is an unmasked 0.
            if (args.Length == 0)
            {
                // Insufficient arguments
                Console.WriteLine("Insufficient arguments. Quitting.");
                
                return 0;
            }

            MemoryMappedFile outfile = null;
            if (!string.IsNullOrEmpty(sOutFile))
            {
                // If the mapping cannot be opened, outfile stays null and Init simply skips
                // writing its status line.
                try
                {
                    outfile = MemoryMappedFile.OpenExisting(sOutFile);
                }
                catch (Exception) 
                {
                }
            }

            // The high 32 bits become k1, which unmasks the command, and the low 32 bits become
            // k2, which masks the reply; for example, a salt of 0x0000000100000002 gives k1 = 1
            // and k2 = 2 before the constant XOR.
            var k1 = (uint)(sign >> 32);
            var k2 = (uint)sign;
            if( ( k1 == 0 ) || ( k2 == 0 ) )
            {
                return 0;
            }
            // obfuscate
            k1 ^= 0x59c08a1c;
            k2 ^= 0x9c0949ab;

            // After masking, a key of zero would make the XOR a no-op, so that case also returns
            // 0.
            if( ( k1 == 0 ) || ( k2 == 0 ) )
            {
                return 0;
            }

            if (string.IsNullOrEmpty(strDB))
            {
                // Without LicDBFile the default metacam.lock found by Utils.GetLocalFile is used.
                strDB = Utils.GetLocalFile("metacam.lock");                
            }
            sLicFile = new LockFile(strDB);
            ILockSrc src = sLicFile;
            // A leading "server=" argument switches to a floating LockUrl made from the text after
            // its first 7 characters, and the arguments shift so the next one is the command; for
            // example, ["server=host:1234", "5"] gives URL "host:1234" and command "5".
            var arg = (args.FirstOrDefault() ?? "").ToLower();
            var isFloating = false;
            if (arg.StartsWith("server="))
            {
                src = new LockUrl(arg.Substring(7));
                isFloating = true;
                args = args.Skip( 1 ).ToArray();
                arg = (args.FirstOrDefault()??"").ToLower();
            }
            
            // Explicit mode turns off automatic BeginSession in Lock.License and periodic
            // validation, so each command controls the session itself.
            Lib.InitSession(src, ELockSession.Explicit);

            // A missing or non-numeric MCAMVersion leaves the product version at 0.
            int.TryParse(Environment.GetEnvironmentVariable("MCAMVersion", EnvironmentVariableTarget.Process), out var MCAMVersion);
            var lic = new Lock(new Product(100, "MetaCAM", MCAMVersion));

            // The command must be a decimal unsigned number; otherwise the reply is an unmasked 0.
            if( !uint.TryParse(arg, out var cm ) )
            {
                return 0;
            }            

            // Deobfuscate arg
            cm ^= k1;

            ulong caps = 0L;
            var retVal = 0;
            // Any uint can be cast to ECmd; values with no matching case reach the default branch.
            var Cmd = (ECmd)cm;
            switch( Cmd )
            {
                case ECmd.ShowUI:
                    {
                        
                        Lock.ShowUI(lic.Product );
                        break;
                    }
                // Both codes begin the session, but only Init offers registration or the license
                // dialog when the status is not OK.
                case ECmd.Init:
                case ECmd.Init2:
                    {
                        lic.BeginSession();

                        if (Cmd == ECmd.Init && lic.Status != ELockError.OK)
                        {
                            if (src is LockFile && !sLicFile.Exists )
                            {
                                lic = Lock.Register(lic.Product);
                            }
                            if (lic != null && lic.Status != ELockError.OK)
                            {
                                Lib.ShowUI(lic);
                            }
                        }

                        // Success needs an OK status and both a check and a take of feature 0 on
                        // MetaCAM's own product ID.
                        if( ( lic.Status == ELockError.OK ) && lic.Check(0, 0) && lic.Take(0, 0) )
                        {
                            retVal = 1;
                        }

                        if( outfile != null )
                        {
                            // Caps stay 0 unless the check succeeded, so a failed Init writes 0 as
                            // the first field.
                            var Locks = LockID( lic.Serial );
                            if( retVal == 1 )
                            {
                                caps = lic.GetCaps(0, 0) | GetAddonMask(lic);
                            }

                            // Spaces are stripped and a blank ID becomes "-", so the line always
                            // has the same number of space-separated fields.
                            var SessionID = Environment.GetEnvironmentVariable("AegisSessionID", EnvironmentVariableTarget.Process) ?? "";
                            SessionID = SessionID.Replace(" ", "");
                            if( SessionID.IsBlank() )
                            {
                                SessionID = "-";
                            }

                            // Fields are caps in decimal, the two serial IDs and whole days left
                            // until expiry, truncated toward zero and negative once expired; for
                            // example, caps 5, IDs 10 and 20 and 3.5 days left give "5 10 20 3".
                            var suffix = $"{caps} {Locks.FirstOrDefault()} {Locks.LastOrDefault()} {(lic.Expiry - Net.NetTime.Now(true)).Days}";
                            if( MCAMClientVersion >= 2 )
                            {
                                suffix = $"{suffix} {SessionID}";
                            }
                            var payload = DataLib.ToB( suffix );
                            
                            // The payload is written at the start of the view, and both the view
                            // and the mapping are disposed afterwards.
                            var VS = outfile.CreateViewStream();
                            if (VS != null)
                            {
                                using (outfile)
                                {
                                    using (VS)
                                    {
                                        VS.Write(payload, 0, payload.Length);
                                    }
                                }
                            }
                        }
                        break;
                    }

                case ECmd.IsValid:
                    retVal = lic.CheckSession() ? 1 : 0;
                    break;

                case ECmd.LockIDLo:
                case ECmd.LockIDHi:
                    {
                        var Locks = LockID( lic.Serial);

                        // Gives index 0 for LockIDLo and 1 for LockIDHi; if the serial yielded
                        // fewer IDs, the reply stays 0.
                        var Id = (int)Cmd - (int)ECmd.LockIDLo;
                        if (Id < Locks.Length)
                        {
                            retVal = Locks[Id];
                        }
                    }
                    break;

                case ECmd.CapsLo:
                case ECmd.CapsHi:
                    {
                        // The 64-bit caps are returned in halves; for example, caps
                        // 0x0000000500000003 give 3 for CapsLo and 5 for CapsHi, and the cast to
                        // int can make a half negative.
                        caps = lic.GetCaps(0, 0) | GetAddonMask(lic);
                        if (cm == (uint)ECmd.CapsHi)
                        {
                            caps >>= 32;
                        }
                        retVal = (int)(caps & 0xFFFFFFFF);
                    }
                    break;

                // Only a floating session releases feature 0 and ends the session; with a local
                // file this command does nothing.
                case ECmd.ShutDown:
                    if( isFloating )
                    {
                        lic.Release( 0, 0);
                        lic.EndSession();
                    }
                    break;

                default:
                    {
                        // The command is read as a bit number in the base caps, without add-on
                        // bits; for example, 3 tests mask 8.
                        Int32 Val = (Int32)cm;
                        if (Val < 0 || Val > 64)
                        {
                            retVal = 0;
                        }
                        else
                        {
                            var mask = (UInt64)(1L << Val);
                            retVal = ((lic.GetCaps(0, 0) & mask) != 0) ? 1 : 0;
                        }
                    }
                    break;
            }

            Log("Command: " + cm.ToString("X"));
            Log("Reply: " + retVal.ToString("X"));

            // Every reply, including 0, is XORed with k2; for example, retVal 1 with k2 = 2
            // returns 3.
            return Sign(retVal, k2);
        }

        /// <summary>
        /// Checks features 36 to 45 against product 101 and sets the bit with the same number for
        /// each licensed one; feature 36 gives bit 36, which CapsHi shows as bit 4.
        /// </summary>
        private static UInt64 GetAddonMask(Lock L)
        {
            UInt64 mask = 0;

            for (var i = 1; i <= 10; i++)
            {
                var feature = 35 + i;

                if (L.Check(feature, 101))
                {
                    mask |= 0x01UL << feature;
                }
            }
            return mask;
        }

        private static int Sign(int v, uint bits)
        {
            return (v ^ (int)bits);
        }

        /// <summary>
        /// An empty serial gives [0, 0]. The serial is split on ':' and '-', and four or more
        /// tokens are joined in pairs. Each of the first two parts is read as hex, and a failed
        /// parse gives 0; for example, "0A-0B:0C-0D" gives 0x0A0B = 2571 and 0x0C0D = 3085, and a
        /// serial with one token gives a one-element array.
        /// </summary>
        private static int[] LockID( string serial )
        {
            if( String.IsNullOrEmpty( serial ) )
            {
                return new int[2] { 0, 0 };
            }

            var Tokens = serial.Split(new char[2] { ':', '-' });
            if (Tokens.Length >= 4)
            {
                Tokens = new string[2] { Tokens[0] + Tokens[1], Tokens[2] + Tokens[3] };
            }            

            return Tokens.Take(2).Select(s => { uint.TryParse(s, Hex, Inv, out var i); return (int)i; }).ToArray();
        }

    }

}
