namespace WinWELNEFENClient.Converters
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;
    using WinWELNEFENClient.ViewModels;
    using WinWELNEFENClient.Views;

    /// <summary>
    /// Convert the view model to view
    /// </summary>
    public class MessageTypeToMessageViewConverter : IValueConverter
    {
        /// <summary>
        /// Converts the Input to View
        /// </summary>
        /// <param name="value">Input data</param>
        /// <param name="targetType">type to covert to</param>
        /// <param name="parameter">one custom param will come as input</param>
        /// <param name="culture">culture info</param>
        /// <returns>return converted value i.e input param data to target type</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // value must be a MessageViewModel. Any other type, or a null Message, throws here
            // because nothing catches it.
            if (((MessageViewModel)value).Message.IsSentMessage)
            {
                // Sent messages get a left margin and received ones a right margin, which offsets
                // the two sides from each other.
                return new SentMessageView { Margin = new Thickness(25, 0, 0, 0) };
            }
            else
            {
                return new MessageView { Margin = new Thickness(0, 0, 25, 0) };
            }
        }

        /// <summary>
        /// Reverse converting the view to model
        /// </summary>
        /// <param name="value">Input data</param>
        /// <param name="targetType">type to covert to</param>
        /// <param name="parameter">one custom param will come as input</param>
        /// <param name="culture">culture info</param>
        /// <returns>return converted value i.e input param data to target type</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
