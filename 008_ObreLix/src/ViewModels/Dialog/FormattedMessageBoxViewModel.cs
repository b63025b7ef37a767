/*
 * Backs a message dialog that shows a title over a list of Paragraph objects. IsInformationMessage
 * is always true, and the single button closes the IClosable passed as the command parameter.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObreLix.Interfaces;
using ObreLix.Views.Dialog;

using System.Collections.Generic;

namespace ObreLix.ViewModels.Dialog
{
    public class FormattedMessageBoxViewModel : ObservableObject
    {
        public List<Paragraph> Paragraphs { get; set; }

        public string Title { get; set; }

        public bool IsInformationMessage => true;

        public IRelayCommand<IClosable> PrimaryButtonClick
        {
            get
            {
                // A fresh command is created on every read of the property; none of them keeps
                // state.
                return new RelayCommand<IClosable>(window =>
                {
                    window.Close();
                });
            }
        }

        public FormattedMessageBoxViewModel(List<Paragraph> paragraphs, string title)
        {
            this.Paragraphs = paragraphs;
            this.Title = title;
        }
    }
}
