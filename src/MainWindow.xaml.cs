/*
 * Runs the main window's PDF tasks. Each operation button carries a string Tag naming a task, and
 * one shared click handler passes that tag to RunOperationAsync, showing running, success,
 * cancellation or error text in StatusText. Each switch branch collects its inputs on the UI
 * thread through modal file, folder and text-prompt dialogs. It then passes the collected values
 * to PdfWork or SyncfusionWord inside Task.Run, so the window stays responsive while the work
 * runs. A dismissed dialog throws OperationCanceledException, which ends the branch and is
 * reported as a cancellation rather than an error.
 */
using System;
using System.IO;
using Microsoft.Win32;
using System.Threading.Tasks;
using System.Windows;
using Button = System.Windows.Controls.Button;
using MessageBox = System.Windows.MessageBox;
using OpenFileDialog = Microsoft.Win32.OpenFileDialog;
using SaveFileDialog = Microsoft.Win32.SaveFileDialog;
using StackPanel = System.Windows.Controls.StackPanel;
using TextBlock = System.Windows.Controls.TextBlock;
using TextBox = System.Windows.Controls.TextBox;

namespace RenreRel;

public partial class MainWindow : Window
{
    public MainWindow() { InitializeComponent(); }

    /// <summary>
    /// This is an async void event handler, so nothing awaits it. Every exception from
    /// RunOperationAsync has to be caught here, or it would reach the dispatcher unhandled.
    /// </summary>
    private async void Operation_Click(object sender, RoutedEventArgs e)
    {
        // If the sender is not a Button, or its Tag is not a string, the handler returns without
        // touching the status text.
        if (sender is not Button { Tag: string op } button) return;
        try
        {
            StatusText.Text = $"Running {button.Content}…";
            await RunOperationAsync(op);
            // This line runs only if the await finished without throwing, so a failed or cancelled
            // operation never shows the success text.
            StatusText.Text = $"{button.Content}: completed successfully.";
        }
        catch (OperationCanceledException) { StatusText.Text = "Operation cancelled."; }
        catch (Exception exception) { StatusText.Text = "Error: " + exception.Message; MessageBox.Show(this, exception.Message, "RenreRel", MessageBoxButton.OK, MessageBoxImage.Error); }
    }

    /// <summary>
    /// A tag that matches no case falls out of the switch without doing anything, and the click
    /// handler then reports it as completed.
    /// </summary>
    private async Task RunOperationAsync(string op)
    {
        switch (op)
        {
            case "Merge":
                string[] files = PickPdfs(multi: true);
                // With fewer than two files, this throws InvalidOperationException instead of
                // OperationCanceledException, so the click handler shows it in an error box.
                if (files.Length < 2) throw new InvalidOperationException("Select at least two PDF files.");
                string dest = SavePdf();
                // The lambda runs on a thread-pool thread, so the code it calls cannot touch WPF
                // controls. It receives only the captured path strings.
                await Task.Run(() => PdfWork.Merge(files, dest));
                break;
            case "Split":
                // PickPdfs was called with multi false, so a confirmed dialog returns exactly one
                // path and index 0 is that file. Cancelling throws before the index is read.
                string source = PickPdfs()[0];
                string folder = PickFolder();
                await Task.Run(() => PdfWork.Split(source, folder));
                break;
            case "Extract":
                string extractSource = PickPdfs()[0];
                // The page list is passed on as raw text. This method does no parsing or
                // validation of it.
                string pages = Ask("Enter pages to extract (e.g. 1,3,5-8):");
                string extractDest = SavePdf();
                await Task.Run(() => PdfWork.Extract(extractSource, pages, extractDest));
                break;
            case "Rotate":
                string rotateSource = PickPdfs()[0];
                string rotatePages = Ask("Pages to rotate (1-n, or all):");
                // int.Parse throws FormatException on text such as "ninety", and the handler shows
                // that as an error. It throws before the destination dialog opens. Numeric values
                // outside 90, 180 and 270, such as 45, are passed on unchecked.
                int angle = int.Parse(Ask("Rotation angle (90, 180 or 270):"));
                string rotateDest = SavePdf();
                await Task.Run(() => PdfWork.Rotate(rotateSource, rotatePages, angle, rotateDest));
                break;
            case "Reorder":
                string reorderSource = PickPdfs()[0];
                string order = Ask("Enter the new page order, listing every page once (e.g. 3,1,2):");
                string reorderDest = SavePdf();
                await Task.Run(() => PdfWork.Reorder(reorderSource, order, reorderDest));
                break;
            case "Compress":
                string compressSource = PickPdfs()[0];
                string compressDest = SavePdf();
                await Task.Run(() => PdfWork.Compress(compressSource, compressDest));
                // After the await, execution continues on the UI thread, so the message box can
                // use this window as its owner.
                MessageBox.Show(this, "The document was re-saved with compressed content streams. This does not downsample embedded images, so size reduction may be limited.", "RenreRel", MessageBoxButton.OK, MessageBoxImage.Information);
                break;
            case "ImagesToPdf":
                OpenFileDialog imageDialog = new() { Filter = "Images|*.png;*.jpg;*.jpeg;*.bmp;*.tif;*.tiff", Multiselect = true };
                // This dialog is built inline instead of using PickPdfs because it filters for
                // image types and allows several files.
                if (imageDialog.ShowDialog() != true) throw new OperationCanceledException();
                string imagesDest = SavePdf();
                await Task.Run(() => PdfWork.ImagesToPdf(imageDialog.FileNames, imagesDest));
                break;
            case "WordToPdf":
                OpenFileDialog wordDialog = new() { Filter = "Word documents|*.doc;*.docx" };
                if (wordDialog.ShowDialog() != true) throw new OperationCanceledException();
                // The Word conversion through PdfWork takes an output folder, not a destination
                // file name.
                string wordFolder = PickFolder();
                string wordFile = wordDialog.FileName;
                await Task.Run(() => PdfWork.WordToPdf(wordFile, wordFolder));
                break;
            case "WordToPdfSyncfusion":
                OpenFileDialog syncWordDialog = new() { Filter = "Word documents|*.doc;*.docx" };
                if (syncWordDialog.ShowDialog() != true) throw new OperationCanceledException();
                // The suggested output name is built from the source name, so report.docx becomes
                // report.pdf.
                SaveFileDialog syncPdfDialog = new() { Filter = "PDF files (*.pdf)|*.pdf", DefaultExt = ".pdf", FileName = Path.GetFileNameWithoutExtension(syncWordDialog.FileName) + ".pdf" };
                if (syncPdfDialog.ShowDialog() != true) throw new OperationCanceledException();
                string wordSource = syncWordDialog.FileName;
                string wordDest = syncPdfDialog.FileName;
                await Task.Run(() => SyncfusionWord.ToPdf(wordSource, wordDest));
                break;
            case "Watermark":
                string watermarkSource = PickPdfs()[0];
                string text = Ask("Watermark text:");
                string watermarkDest = SavePdf();
                await Task.Run(() => PdfWork.Watermark(watermarkSource, text, watermarkDest));
                break;
            case "PageNumbers":
                string numberSource = PickPdfs()[0];
                string numberDest = SavePdf();
                await Task.Run(() => PdfWork.PageNumbers(numberSource, numberDest));
                break;
            case "Protect":
                string protectSource = PickPdfs()[0];
                string openPassword = Ask("Set PDF open password:");
                string protectDest = SavePdf();
                await Task.Run(() => PdfWork.Protect(protectSource, openPassword, protectDest));
                break;
            case "Unlock":
                string unlockSource = PickPdfs()[0];
                string currentPassword = Ask("Enter the existing PDF password (only proceed if authorised):");
                string unlockDest = SavePdf();
                await Task.Run(() => PdfWork.Unlock(unlockSource, currentPassword, unlockDest));
                break;
            case "MetadataView":
                string metadataSource = PickPdfs()[0];
                // The string returned by Task.Run comes back to the UI thread and is shown in a
                // message box. No file is written.
                string metadata = await Task.Run(() => PdfWork.Metadata(metadataSource));
                MessageBox.Show(this, metadata, "PDF metadata", MessageBoxButton.OK, MessageBoxImage.Information);
                break;
            case "MetadataEdit":
                string metadataEditSource = PickPdfs()[0];
                string title = Ask("Title:");
                string author = Ask("Author:");
                string subject = Ask("Subject:");
                string keywords = Ask("Keywords:");
                string metadataDest = SavePdf();
                await Task.Run(() => PdfWork.EditMetadata(metadataEditSource, title, author, subject, keywords, metadataDest));
                break;
            case "Text":
                string textSource = PickPdfs()[0];
                // Text is extracted before the save dialog opens. If the user then cancels, the
                // work already done is discarded.
                string extracted = await Task.Run(() => PdfWork.ExtractText(textSource));
                SaveFileDialog textDialog = new() { Filter = "Text file|*.txt", DefaultExt = ".txt", FileName = Path.GetFileNameWithoutExtension(textSource) + ".txt" };
                if (textDialog.ShowDialog() != true) throw new OperationCanceledException();
                await Task.Run(() => File.WriteAllText(textDialog.FileName, extracted));
                break;
        }
    }

    /// <summary>
    /// The method returns every selected path. Callers that pass multi false take element 0.
    /// </summary>
    private static string[] PickPdfs(bool multi = false)
    {
        OpenFileDialog dialog = new() { Filter = "PDF files (*.pdf)|*.pdf", Multiselect = multi };
        if (dialog.ShowDialog() != true) throw new OperationCanceledException();
        return dialog.FileNames;
    }

    /// <summary>
    /// DefaultExt adds ".pdf" when the typed name has no extension. Cancelling the dialog throws
    /// rather than returning null.
    /// </summary>
    private static string SavePdf()
    {
        SaveFileDialog dialog = new() { Filter = "PDF files (*.pdf)|*.pdf", DefaultExt = ".pdf" };
        if (dialog.ShowDialog() != true) throw new OperationCanceledException();
        return dialog.FileName;
    }
    /// <summary>
    /// Builds a small modal prompt in code. An empty box returns an empty string, while closing the
    /// window without pressing Continue throws OperationCanceledException.
    /// </summary>
    private static string Ask(string prompt)
    {
        // CenterOwner only takes effect when an Owner is set. No Owner is assigned here.
        Window window = new() { Title = "RenreRel", Width = 440, Height = 170, WindowStartupLocation = WindowStartupLocation.CenterOwner, ResizeMode = ResizeMode.NoResize };
        StackPanel panel = new() { Margin = new Thickness(16) };
        panel.Children.Add(new TextBlock { Text = prompt, Margin = new Thickness(0, 0, 0, 8), TextWrapping = TextWrapping.Wrap });
        TextBox textBox = new() { Margin = new Thickness(0, 0, 0, 12), Padding = new Thickness(6) };
        panel.Children.Add(textBox);
        // IsDefault makes Enter in the text box act as a click on Continue.
        Button okButton = new() { Content = "Continue", IsDefault = true, MinHeight = 30, Padding = new Thickness(8) };
        panel.Children.Add(okButton);
        window.Content = panel;
        // Setting DialogResult on a window opened with ShowDialog closes it and makes ShowDialog
        // return true.
        okButton.Click += (_, _) => { window.DialogResult = true; };
        if (window.ShowDialog() != true) throw new OperationCanceledException();
        return textBox.Text;
    }
    private static string PickFolder()
    {
        // This uses the Windows Forms folder browser, whose result is compared with the Forms
        // DialogResult.OK value. The using statement disposes the dialog when the method returns.
        using var dialog = new System.Windows.Forms.FolderBrowserDialog();
        if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK) throw new OperationCanceledException();
        return dialog.SelectedPath;
    }
}
