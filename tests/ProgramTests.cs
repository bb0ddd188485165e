/*
 * Tests the built xlser program from outside by starting it as a separate dotnet process for each
 * mode and comparing the files it leaves in its working folder with exact expected bytes or text.
 * FindStubs runs once to locate the sample inputs. Run gives every call its own empty temporary
 * folder, requires a zero exit code and hands the folder back for inspection. Head and Tail hold
 * the fixed text expected around both generated headers.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace xlser.Tests
{
    // Each test starts the built program in a fresh folder, as a user would, on the sample workbook
    // and the sample definition files in stubs/.
    public class ProgramTests
    {
        /// <summary>
        /// Set once when the class is first used; if the search below fails, the type initializer
        /// throws and every test in the class fails with it.
        /// </summary>
        static readonly string stubs = FindStubs();

        static string FindStubs()
        {
            DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory);
            // Walks upward from the test output folder until an ancestor holds
            // stubs/dress_up.xlsx. If none does, Parent turns null at the filesystem root and the
            // next check throws.
            while (!File.Exists(Path.Combine(dir.FullName, "stubs", "dress_up.xlsx")))
            {
                dir = dir.Parent;
            }
            return Path.Combine(dir.FullName, "stubs");
        }

        static string Run(string mode)
        {
            // A new folder per call keeps one mode's output from being seen by another test, since
            // the files are read back relative to this working directory.
            string dir = Directory.CreateTempSubdirectory("xlser").FullName;
            ProcessStartInfo start = new ProcessStartInfo("dotnet") { WorkingDirectory = dir };
            // The program is looked for next to the test assembly, so its build output must sit in
            // the same folder; it receives the workbook path first, then the mode.
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "xlser.dll"));
            start.ArgumentList.Add(Path.Combine(stubs, "dress_up.xlsx"));
            start.ArgumentList.Add(mode);
            start.Environment["XY_PROJECT"] = Path.Combine(stubs, "xy_project");
            using (Process program = Process.Start(start))
            {
                // Waits with no timeout, so a program that never exits stalls the test run.
                program.WaitForExit();
                Assert.Equal(0, program.ExitCode);
            }
            return dir;
        }

        /// <summary>
        /// Raw literal whose closing indentation is stripped from each line; the final blank line
        /// makes Head end with a newline after the slash line, so the body starts on a line of its
        /// own.
        /// </summary>
        const string Head = """
            #include "DressUpData.h"

            namespace xy_system {
            namespace dress_up {
            /////////////////////////////////////////////////////////////

            """;

        const string Tail = """
            /////////////////////////////////////////////////////////////
            } // namespace dress_up
            } // namespace xy_system

            """;

        [Fact]
        public void KisekaeWritesLittleEndianRecordsOfRowsWithAnId()
        {
            string dir = Run("kisekae");

            // ID, name, place, brand, colour, pattern, image, keyword, price; the row without an ID
            // is dropped, the empty pattern is -1 and the empty price 0.
            short[] records = { 1, 100, 0, 103, 104, 106, 108, 109, 1200, 3, 102, 1, 103, 105, -1, 108, 109, 0 };
            // Splits each short into its low byte, then its high byte: 1200 = 0x04B0 gives B0 04
            // and -1 gives FF FF, so the 18 values become 36 bytes.
            byte[] expected = records.SelectMany(v => new[] { (byte)v, (byte)(v >> 8) }).ToArray();
            Assert.Equal(expected, File.ReadAllBytes(Path.Combine(dir, "kisekae.xbin")));
        }

        [Fact]
        public void ManekinWritesTheTableUpToTheRowWithoutAMannequinId()
        {
            string dir = Run("manekin");

            // Exact comparison: set slots carry a hero:: or heroine:: prefix while unset ones
            // appear as a bare ID_SYSTEM_NONE; the hero macro has fifteen arguments and the
            // heroine macro sixteen.
            Assert.Equal(Head + """
                static const mannequin_fashion_table[] = {
                HERO_SAVE_FASHION_MACRO(
                  hero::SKIN_00,
                  hero::HAIRCOLOR_00,
                  hero::ID_hat00_d01,
                  hero::ID_fronthair00_d01,
                  hero::ID_hair00_d01,
                  hero::ID_face00,
                  hero::ID_tops00_d01,
                  hero::ID_bottoms00_d01,
                  hero::ID_socks00_d01,
                  hero::ID_shoes00_d01,
                  ID_SYSTEM_NONE,
                  ID_SYSTEM_NONE,
                  hero::ID_point00_d01,
                  hero::ID_stand01_d01,
                  ID_SYSTEM_NONE
                ),
                HEROINE_SAVE_FASHION_MACRO(
                  heroine::SKIN_00,
                  heroine::HAIRCOLOR_00,
                  ID_SYSTEM_NONE,
                  heroine::ID_fronthair01_d01,
                  heroine::ID_hair01_d01,
                  ID_SYSTEM_NONE,
                  ID_SYSTEM_NONE,
                  ID_SYSTEM_NONE,
                  heroine::ID_onepiece00_d01,
                  ID_SYSTEM_NONE,
                  heroine::ID_shoes01_d01,
                  heroine::ID_bag00_d01,
                  heroine::ID_bangle00_d01,
                  ID_SYSTEM_NONE,
                  ID_SYSTEM_NONE,
                  heroine::ID_hook00_d01
                ),
                };

                """ + Tail, File.ReadAllText(Path.Combine(dir, "DressUpMannequin.h")));
        }

        [Fact]
        public void SetWritesANamedConstantPerRow()
        {
            string dir = Run("set");

            // Unlike the mannequin table, each row becomes its own named constant, whose type
            // matches the macro and which ends with a semicolon instead of a comma.
            Assert.Equal(Head + """
                static const HeroFashion FASHION_HERO_SCHOOL =
                HERO_SAVE_FASHION_MACRO(
                  hero::SKIN_01,
                  hero::HAIRCOLOR_01,
                  ID_SYSTEM_NONE,
                  hero::ID_fronthair00_d01,
                  hero::ID_hair00_d01,
                  hero::ID_face01,
                  hero::ID_tops01_d01,
                  hero::ID_bottoms00_d01,
                  hero::ID_socks00_d01,
                  hero::ID_shoes00_d01,
                  hero::ID_bag00_d01,
                  ID_SYSTEM_NONE,
                  ID_SYSTEM_NONE,
                  ID_SYSTEM_NONE,
                  ID_SYSTEM_NONE
                );
                static const HeroineFashion FASHION_HEROINE_SUMMER =
                HEROINE_SAVE_FASHION_MACRO(
                  ID_SYSTEM_NONE,
                  heroine::HAIRCOLOR_02,
                  heroine::ID_hat00_d01,
                  heroine::ID_fronthair01_d01,
                  heroine::ID_hair01_d01,
                  heroine::ID_face01,
                  ID_SYSTEM_NONE,
                  ID_SYSTEM_NONE,
                  heroine::ID_onepiece00_d01,
                  ID_SYSTEM_NONE,
                  heroine::ID_shoes01_d01,
                  ID_SYSTEM_NONE,
                  heroine::ID_bangle00_d01,
                  heroine::ID_point00_d01,
                  ID_SYSTEM_NONE,
                  ID_SYSTEM_NONE
                );

                """ + Tail, File.ReadAllText(Path.Combine(dir, "DressUpSetFashion.h")));
        }

        [Fact]
        public void AnUnknownModeWritesNoFile()
        {
            string dir = Run("catalog");

            // Run has already required exit code 0, so an unrecognised mode counts as a successful
            // run that simply creates nothing.
            Assert.Empty(Directory.GetFileSystemEntries(dir));
        }
    }
}
