using RenlaVik.ViewModels;
using RenlaVik.ViewModels.Sonde;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenlaVik.Views.Sonde
{
    /// <summary>
    /// The voice sample recorder over a survey page (SubMenuPage): a new survey id in
    /// ShouldReloadAudio opens it for that survey.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AudioRecorderView : BaseContentView
    {
        AudioRecorderViewModel _audioRecorderViewModel;

        /// <summary>
        /// The survey id the recorder is for; 0 means none. Each change to an id opens the recorder.
        /// </summary>
        public static readonly BindableProperty ShouldReloadAudioProperty =
            BindableProperty.Create(nameof(ShouldReloadAudio), typeof(int), typeof(AudioRecorderView), 0, propertyChanged: (bindable, oldValue, newValue) =>
            {
                var audioRecorderView = (AudioRecorderView)bindable;
                if ((int)newValue != 0)
                {
                    audioRecorderView._audioRecorderViewModel.Load((int)newValue, audioRecorderView.BindingContext as SubMenuViewModel);
                }
            });

        public int ShouldReloadAudio
        {
            get { return (int)GetValue(ShouldReloadAudioProperty); }
            set { SetValue(ShouldReloadAudioProperty, value); }
        }

        public AudioRecorderView()
        {
            InitializeComponent();
            _audioRecorderViewModel = new AudioRecorderViewModel();
            Content.BindingContext = _audioRecorderViewModel;
        }

        /// <summary>
        /// Called by the page's back button: closes the recorder.
        /// </summary>
        public void ResetOnBackButton()
        {
            _audioRecorderViewModel.Reset();
        }
    }
}
