using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace EllaTro.Classes
{
    /// <summary>
    /// Program güncelleme işlemlerini yöneten sınıf
    /// </summary>
    public static class ProgramUpdate
    {
        /// <summary>
        /// Inserted unescaped into single-quoted script strings, so it must not contain a single
        /// quote.
        /// </summary>
        private const string UPDATE_URL = "https://updates.example/downloads/EllaTro.zip";
        /// <summary>
        /// The zip must hold a top-level folder with this name, and its contents are copied over
        /// the program folder. It is also inserted unescaped into quoted script text.
        /// </summary>
        private const string UPDATE_FOLDER_NAME = "EllaTro";

        /// <summary>
        /// Güncelleme sürecini başlatır
        /// </summary>
        public static void StartUpdate()
        {
            // Any failure before the script starts, such as writing the temp file, shows this
            // message and leaves the program running.
            try
            {
                var result = MessageBox.Show(
                    "Program güncellenecek ve yeniden başlatılacaktır.\n\nDevam etmek istiyor musunuz?",
                    "Program Güncelleme",
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Question);

                if (result != DialogResult.Yes)
                    return;

                // Fixed name in the temp folder, so each run overwrites the previous script.
                string scriptPath = Path.Combine(Path.GetTempPath(), "EllaTroUpdate.ps1");
                string currentExePath = Application.ExecutablePath;
                string currentDirectory = Path.GetDirectoryName(currentExePath);
                string currentExeName = Path.GetFileName(currentExePath);
                // The script polls this process id and replaces files only after the process
                // exits, since a running executable's files stay locked.
                int currentProcessId = Process.GetCurrentProcess().Id;

                string scriptContent = CreateUpdateScript(currentProcessId, currentExePath, currentDirectory, currentExeName);
                
                // Encoding.UTF8 writes a byte order mark. Without it, Windows PowerShell reads the
                // script in the ANSI code page and garbles the Turkish and box-drawing characters.
                File.WriteAllText(scriptPath, scriptContent, System.Text.Encoding.UTF8);

                // Bypass lets the temp script run whatever the machine's execution policy is.
                // -NoExit keeps the window open after the script ends.
                var psi = new ProcessStartInfo
                {
                    FileName = "powershell.exe",
                    Arguments = $"-ExecutionPolicy Bypass -WindowStyle Normal -NoExit -File \"{scriptPath}\"",
                    UseShellExecute = true
                };

                // Launch first, then exit. The script waits up to 10 seconds for this process to
                // disappear before force-stopping it.
                Process.Start(psi);
                Application.Exit();
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    $"Güncelleme başlatılırken hata oluştu:\n\n{ex.Message}",
                    "Hata",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// PowerShell tek tırnaklı metin içinde kullanılacak değeri kaçışlar
        /// </summary>
        private static string EscapeSingleQuotes(string value)
        {
            // Inside single quotes, PowerShell's only escape is a doubled quote, so a'b becomes
            // a''b. Null passes through unchanged.
            return value == null ? value : value.Replace("'", "''");
        }

        /// <summary>
        /// The generated script waits for exit, clears old temp files, downloads and extracts the
        /// update, and backs up *.exe, *.dll, *.config and *.json into Backup_&lt;timestamp&gt;,
        /// skipping earlier Backup_ folders. It then copies the new files except
        /// EllaTroConfig.json, deletes temp files and backups older than 30 days, and restarts. On
        /// any error it shows a popup, tries to start the existing executable and waits for Enter.
        /// </summary>
        private static string CreateUpdateScript(int processId, string exePath, string exeDirectory, string exeName)
        {
            // Both paths are removed before downloading because ExtractToDirectory throws when a
            // file it would write already exists.
            string zipPath = EscapeSingleQuotes(Path.Combine(Path.GetTempPath(), "EllaTro.zip"));
            string extractPath = EscapeSingleQuotes(Path.Combine(Path.GetTempPath(), "EllaTro_Extract"));
            // Every path below is placed inside single quotes in the script, hence the escaping;
            // already escaped values must not be escaped again.
            exePath = EscapeSingleQuotes(exePath);
            exeDirectory = EscapeSingleQuotes(exeDirectory);

            // In this verbatim interpolated string, "" yields a literal double quote and {{ }}
            // yield literal braces for PowerShell blocks. Wait progress is 10 + elapsed/10*10,
            // capped at 20; after 3 seconds it shows 13. Backup relative paths strip
            // exeDirectory's length plus one separator, and copy targets swap the extract prefix
            // for exeDirectory, so both depend on exact path spelling.
            string script = $@"
# EllaTro Otomatik Güncelleme Scripti
# Oluşturulma: {DateTime.Now}

$Host.UI.RawUI.WindowTitle = 'EllaTro Güncelleniyor...'
Write-Host '═══════════════════════════════════════════════════════' -ForegroundColor Cyan
Write-Host '    ELLATRO - OTOMATIK GÜNCELLEME    ' -ForegroundColor Yellow
Write-Host '═══════════════════════════════════════════════════════' -ForegroundColor Cyan
Write-Host ''

# Adım 1: Program kapatma
Write-Progress -Activity 'Güncelleme İşlemi' -Status 'Program kapatılıyor...' -PercentComplete 10
Write-Host '[1/6] Program kapatılıyor...' -ForegroundColor Green

$timeout = 10
$elapsed = 0
while ((Get-Process -Id {processId} -ErrorAction SilentlyContinue) -and ($elapsed -lt $timeout)) {{
    Start-Sleep -Milliseconds 500
    $elapsed += 0.5
    $percent = [Math]::Min(10 + ($elapsed / $timeout * 10), 20)
    Write-Progress -Activity 'Güncelleme İşlemi' -Status ""Program kapatılması bekleniyor... ($elapsed/$timeout saniye)"" -PercentComplete $percent
}}

if (Get-Process -Id {processId} -ErrorAction SilentlyContinue) {{
    Write-Host '  ⚠ Program zorla kapatılıyor...' -ForegroundColor Yellow
    Stop-Process -Id {processId} -Force -ErrorAction SilentlyContinue
    Start-Sleep -Seconds 1
}}

Write-Host '  ✓ Program kapatıldı.' -ForegroundColor Green
Write-Host ''
Start-Sleep -Seconds 1

# Geçici dosyaları temizle
if (Test-Path '{zipPath}') {{
    Remove-Item '{zipPath}' -Force -ErrorAction SilentlyContinue
}}
if (Test-Path '{extractPath}') {{
    Remove-Item '{extractPath}' -Recurse -Force -ErrorAction SilentlyContinue
}}

try {{
    # Adım 2: Güncelleme dosyasını indir
    Write-Progress -Activity 'Güncelleme İşlemi' -Status 'Güncelleme dosyası indiriliyor...' -PercentComplete 25
    Write-Host '[2/6] Güncelleme dosyası indiriliyor...' -ForegroundColor Green
    Write-Host '  URL: {UPDATE_URL}' -ForegroundColor Gray
    
    # Senkron indirme (basit ve güvenilir)
    $webClient = New-Object System.Net.WebClient
    $webClient.DownloadFile('{UPDATE_URL}', '{zipPath}')
    
    Write-Host '  ✓ İndirme tamamlandı.' -ForegroundColor Green
    Start-Sleep -Seconds 1
    Write-Host ''

    # Adım 3: Zip dosyasını kontrol ve extract et
    Write-Progress -Activity 'Güncelleme İşlemi' -Status 'Dosyalar açılıyor...' -PercentComplete 50
    Write-Host '[3/6] Zip dosyası açılıyor...' -ForegroundColor Green
    
    if (-not (Test-Path '{zipPath}')) {{
        throw 'İndirilen dosya bulunamadı!'
    }}

    Add-Type -AssemblyName System.IO.Compression.FileSystem
    [System.IO.Compression.ZipFile]::ExtractToDirectory('{zipPath}', '{extractPath}')
    Start-Sleep -Seconds 1
    Write-Host '  ✓ Dosyalar açıldı.' -ForegroundColor Green
    Write-Host ''

    $updateContentPath = Join-Path '{extractPath}' '{UPDATE_FOLDER_NAME}'
    
    if (-not (Test-Path $updateContentPath)) {{
        throw 'Güncelleme klasörü ({UPDATE_FOLDER_NAME}) zip içinde bulunamadı!'
    }}

    # Adım 4: Yedek oluştur
    Write-Progress -Activity 'Güncelleme İşlemi' -Status 'Yedek oluşturuluyor...' -PercentComplete 60
    Write-Host '[4/6] Mevcut dosyaların yedeği alınıyor...' -ForegroundColor Green
    
    $backupPath = Join-Path '{exeDirectory}' ""Backup_$(Get-Date -Format 'yyyyMMdd_HHmmss')""
    New-Item -ItemType Directory -Path $backupPath -Force | Out-Null
    
    $filesToBackup = Get-ChildItem -Path '{exeDirectory}' -Include *.exe,*.dll,*.config,*.json -Recurse | Where-Object {{
        $_.FullName -notmatch '\\Backup_'
    }}
    $fileCount = $filesToBackup.Count
    $currentFile = 0
    
    $filesToBackup | ForEach-Object {{
        $currentFile++
        $percent = 60 + (($currentFile / $fileCount) * 10)
        Write-Progress -Activity 'Güncelleme İşlemi' -Status ""Yedekleniyor... ($currentFile/$fileCount)"" -PercentComplete $percent
        
        $relativePath = $_.FullName.Substring('{exeDirectory}'.Length + 1)
        $backupFilePath = Join-Path $backupPath $relativePath
        $backupFileDir = Split-Path $backupFilePath -Parent
        
        if (-not (Test-Path $backupFileDir)) {{
            New-Item -ItemType Directory -Path $backupFileDir -Force | Out-Null
        }}
        
        Copy-Item $_.FullName -Destination $backupFilePath -Force
    }}
    
    Start-Sleep -Seconds 1
    Write-Host ""  ✓ Yedek oluşturuldu: $backupPath"" -ForegroundColor Green
    Write-Host ''

    # Adım 5: Yeni dosyaları kopyala
    Write-Progress -Activity 'Güncelleme İşlemi' -Status 'Güncelleme dosyaları kopyalanıyor...' -PercentComplete 70
    Write-Host '[5/6] Güncelleme dosyaları kopyalanıyor...' -ForegroundColor Green
    
    $filesToCopy = Get-ChildItem -Path $updateContentPath -Recurse
    $totalFiles = $filesToCopy.Count
    $copiedFiles = 0
    
    $filesToCopy | ForEach-Object {{
        $copiedFiles++
        $percent = 70 + (($copiedFiles / $totalFiles) * 20)
        Write-Progress -Activity 'Güncelleme İşlemi' -Status ""Kopyalanıyor... ($copiedFiles/$totalFiles)"" -PercentComplete $percent
        
        $targetPath = $_.FullName.Replace($updateContentPath, '{exeDirectory}')
        
        # EllaTroConfig.json dosyasını atla (mevcut config korunur)
        if ($_.Name -eq 'EllaTroConfig.json') {{
            Write-Host ""  >> EllaTroConfig.json atlandi (mevcut ayarlar korundu)"" -ForegroundColor Yellow
            return
        }}
        
        if ($_.PSIsContainer) {{
            if (-not (Test-Path $targetPath)) {{
                New-Item -ItemType Directory -Path $targetPath -Force | Out-Null
            }}
        }} else {{
            $targetDir = Split-Path $targetPath -Parent
            if (-not (Test-Path $targetDir)) {{
                New-Item -ItemType Directory -Path $targetDir -Force | Out-Null
            }}
            
            Copy-Item $_.FullName -Destination $targetPath -Force -ErrorAction Stop
        }}
    }}
    
    Start-Sleep -Seconds 1
    Write-Host ""  ✓ $copiedFiles dosya kopyalandı."" -ForegroundColor Green
    Write-Host ''

    # Adım 6: Temizlik ve yeniden başlatma
    Write-Progress -Activity 'Güncelleme İşlemi' -Status 'Temizlik yapılıyor...' -PercentComplete 90
    Write-Host '[6/6] Temizlik ve son işlemler...' -ForegroundColor Green
    
    Remove-Item '{zipPath}' -Force -ErrorAction SilentlyContinue
    Remove-Item '{extractPath}' -Recurse -Force -ErrorAction SilentlyContinue

    Get-ChildItem -Path '{exeDirectory}' -Directory -Filter 'Backup_*' | 
        Where-Object {{ $_.CreationTime -lt (Get-Date).AddDays(-30) }} |
        Remove-Item -Recurse -Force -ErrorAction SilentlyContinue
    Start-Sleep -Seconds 1
    
    Write-Host '  ✓ Geçici dosyalar temizlendi.' -ForegroundColor Green
    Write-Host ''
    
    Write-Progress -Activity 'Güncelleme İşlemi' -Status 'Tamamlandı!' -PercentComplete 100
    
    Write-Host '═══════════════════════════════════════════════════════' -ForegroundColor Cyan
    Write-Host '    ✓ GÜNCELLEME BAŞARIYLA TAMAMLANDI!    ' -ForegroundColor Green
    Write-Host '═══════════════════════════════════════════════════════' -ForegroundColor Cyan
    Write-Host ''
    Write-Host 'Program yeniden başlatılıyor...' -ForegroundColor Yellow
    
    # Başarı mesajı göster
    $wshell = New-Object -ComObject Wscript.Shell
    $wshell.Popup(""✓ Güncelleme başarıyla tamamlandı!`n`nProgram yeniden başlatılıyor..."", 3, ""Güncelleme Başarılı"", 0x40)
    
    Start-Sleep -Seconds 1
    Start-Process '{exePath}'
    
    Write-Host 'Pencere 5 saniye sonra kapanacak...' -ForegroundColor Gray
    Start-Sleep -Seconds 5
    
}} catch {{
    Write-Host ''
    Write-Host '═══════════════════════════════════════════════════════' -ForegroundColor Red
    Write-Host '    ✗ GÜNCELLEME HATASI!    ' -ForegroundColor Red
    Write-Host '═══════════════════════════════════════════════════════' -ForegroundColor Red
    Write-Host ""Hata: $($_.Exception.Message)"" -ForegroundColor Red
    Write-Host ''
    
    # Hata mesajı göster
    $wshell = New-Object -ComObject Wscript.Shell
    $wshell.Popup(""✗ Güncelleme sırasında hata oluştu:`n`n$($_.Exception.Message)`n`nProgram yedekten geri yüklenebilir.`n`nYedek klasörü: Backup_..."", 0, ""Güncelleme Hatası"", 0x10)
    
    # Programı yine de başlatmayı dene
    Write-Host 'Program başlatılmaya çalışılıyor...' -ForegroundColor Yellow
    Start-Process '{exePath}' -ErrorAction SilentlyContinue
    
    Write-Host ''
    Write-Host 'Hata detaylarını görmek için pencereyi inceleyebilirsiniz.' -ForegroundColor Gray
    Write-Host 'Pencere Enter tuşuna basıldığında kapanacak...' -ForegroundColor Gray
    Read-Host
}}
";
            return script;
        }
    }
}
