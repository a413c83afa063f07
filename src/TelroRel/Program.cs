/*
 * Creates the form and Main, initializes the devices, and then runs a fixed-step loop that calls
 * MainLoop about every 33 ms. Timing comes from the winmm multimedia timer set to 1 ms resolution.
 * Between ticks the loop sleeps for the remaining time and pumps window messages with DoEvents,
 * which keeps the form responsive and lets it close. When the form is destroyed the loop ends, the
 * timer period is restored and the volume is saved.
 */
using System;
using System.Runtime.InteropServices; // 追加
using System.IO; // 追加
using System.Collections.Generic; // 追加
using System.Windows.Forms;
using System.Threading;

namespace TelroRel {
	static class Program {
                [DllImport("winmm.dll")]
                public static extern int timeGetTime();
                [DllImport("winmm.dll")]
                public static extern void timeBeginPeriod(uint uPeriod);
                [DllImport("winmm.dll")]
                public static extern void timeEndPeriod(uint uPeriod);

        /// <summary>
        /// アプリケーションのメイン エントリ ポイントです。
        /// </summary>
        [STAThread]
        static void Main() {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            using (MainForm form = new MainForm()) {
                using (Main main = new Main()) {

                    // On failure the using blocks dispose Main and the form before the timer
                    // period is ever raised.
                    if (!main.InitializeApplication(form)) { return; }

                    form.Show();

                    timeBeginPeriod(1);
                    timeGetTime();
                    // マルチメディアタイマ
                    int nextTime = timeGetTime();
                    float DeltaTime = 1000.0f / 30.0f;
                    while (form.Created) {
                        // 現在時間を取得（GetTickCoutよりも事実上精度が良い）
                        int nowTime = timeGetTime();
                        // 現在時間が次の時刻を越えていた場合、処理を行う
                        if (nowTime >= nextTime) {
                            main.MainLoop();
                            // The cast truncates 33.33 to 33, so at nowTime 1000 the next frame is
                            // due at 1033. The deadline is measured from now rather than from the
                            // old deadline, so a late frame delays all later frames instead of
                            // catching up.
                            nextTime = (int)DeltaTime + nowTime;
                        }
                        else {
                            // 現在の時間と次に処理すべき時間との差が大きいので猶予を与える
                            Thread.Sleep(nextTime - nowTime);
                        }
                        Application.DoEvents();
                    }
                    // This is paired with timeBeginPeriod(1) above.
                    timeEndPeriod(1);
                    form.SaveVolume();
                }
            }
        }
    }
}
