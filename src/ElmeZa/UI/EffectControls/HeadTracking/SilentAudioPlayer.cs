/*
 * Plays silence to one audio output device through NAudio's WASAPI output. PlaySilentAudioToDevice
 * finds the active render endpoint whose ID matches the given one, ignoring case. It queues one
 * second of zeroed 48 kHz 16-bit stereo samples into a buffer and starts a shared-mode player on
 * that buffer. Dispose stops and releases the player, and it also runs before each new player is
 * created. If no endpoint matches, the call logs a message and returns without touching the
 * current player.
 */
using NAudio.CoreAudioApi;
using NAudio.Wave;
using System;

namespace ElmeZa.UI.EffectControls.HeadTracking
{
    public class SilentAudioPlayer : IDisposable
    {
        private WasapiOut _waveOut;
        private BufferedWaveProvider _silentProvider;

        public void PlaySilentAudioToDevice(string endpointID)
        {
            // 列出所有可用的播放設備
            using MMDeviceEnumerator enumerator = new MMDeviceEnumerator();
            var devices = enumerator.EnumerateAudioEndPoints(DataFlow.Render, DeviceState.Active);

            MMDevice selectedDevice = null;
            foreach (var device in devices)
            {
                if (device.ID.ToLower() == endpointID.ToLower()) // 指定設備
                {
                    selectedDevice = device;
                    break;
                }
                // Endpoints that don't match are released during the loop, and the matching one is
                // kept for the player.
                device.Dispose();
            }

            if (selectedDevice == null)
            {
                Console.WriteLine("Error: Failed to find the device.");
                return;
            }

            // 創建無聲音音訊格式
            WaveFormat waveFormat = new WaveFormat(48000, 16, 2); // 48 kHz, 16-bit, 立體聲
            _silentProvider = new BufferedWaveProvider(waveFormat);

            // 創建無聲音資料
            byte[] silentBuffer = new byte[waveFormat.AverageBytesPerSecond]; // 1 秒無聲音
            _silentProvider.AddSamples(silentBuffer, 0, silentBuffer.Length);

            // 使用 WasapiOut 播放音頻
            // A player from an earlier call is stopped and released first.
            Dispose();
            // Uses shared mode with event-driven sync and 100 ms latency.
            _waveOut = new WasapiOut(selectedDevice, AudioClientShareMode.Shared, true, 100); // 100 毫秒的緩衝區
            _waveOut.Init(_silentProvider);
            _waveOut.Play();
        }

        public void Dispose()
        {
            // 停止和釋放資源
            _waveOut?.Stop();
            _waveOut?.Dispose();
            _waveOut = null;
        }
    }
}
