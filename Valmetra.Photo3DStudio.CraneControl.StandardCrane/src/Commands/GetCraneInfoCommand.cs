/*
 * Runs the "i" command and gathers four values, each arriving as its own reply line that the
 * command runner forwards. HandleVersion stores the version and sets the status to Processing.
 * Later lines passed to HandleCustomMessage fill serial number, minimum and maximum in that fixed
 * order, each only once. The field a line fills depends only on arrival order, not on which
 * pattern the runner matched. Each public getter first calls ThrowIfNotFinishedSuccessfully, so
 * the values are only readable after the completion line has set the status.
 */
using Valmetra.Photo3DStudio.CraneControl.StandardCrane.Commands;
using Valmetra.Photo3DStudio.TurntableControl.Exceptions;
using Valmetra.Photo3DStudio.TurntableControl.Extensions;
using Valmetra.Photo3DStudio.TurntableControl.Interfaces;

namespace Valmetra.Photo3DStudio.CraneControl.StandardCrane.Commands
{
    public sealed class GetCraneInfoCommand : StandardCraneCommandBase
    {
        private string? _version;
        private string? _serialNumber;
        private int? _minPosition;
        private int? _maxPosition;

        public GetCraneInfoCommand() : base("i")
        {
        }

        public string Version
        {
            get
            {
                this.ThrowIfNotFinishedSuccessfully();
                return _version!;
            }
            private set => _version = value;
        }

        public string SerialNumber
        {
            get
            {
                this.ThrowIfNotFinishedSuccessfully();
                return _serialNumber!;
            }
            private set => _serialNumber = value;
        }

        public int MinPosition
        {
            get
            {
                this.ThrowIfNotFinishedSuccessfully();
                // Yields 0 when no minimum line was received before completion.
                return _minPosition ?? 0;
            }
            private set => _minPosition = value;
        }

        public int MaxPosition
        {
            get
            {
                this.ThrowIfNotFinishedSuccessfully();
                return _maxPosition ?? 0;
            }
            private set => _maxPosition = value;
        }

        /// <summary>
        /// Has to come first: HandleCustomMessage drops every line until a version is stored.
        /// </summary>
        public void HandleVersion(string message)
        {
            _version = message;
            Status = TurntableCommandStatus.Processing;
        }

        public override void HandleCustomMessage(string message)
        {
            // Lines arriving before the version, such as a stray serial or limit line, are
            // discarded without error.
            if (_version == null)
            {
                return;
            }

            if (_serialNumber == null)
            {
                _serialNumber = message;
                return;
            }

            // For example, the runner passes "120" from "MIN = 120", which parses to 120; empty,
            // non-numeric or out-of-range text is rethrown as InvalidDataReceivedException.
            if (!_minPosition.HasValue)
            {
                try
                {
                    _minPosition = int.Parse(message);
                }
                catch (System.Exception)
                {
                    throw new InvalidDataReceivedException("Cannot parse min value from message.");
                }

                return;
            }

            // Once the maximum is set, any further line reaching this method is ignored.
            if (!_maxPosition.HasValue)
            {
                try
                {
                    _maxPosition = int.Parse(message);
                }
                catch (System.Exception)
                {
                    throw new InvalidDataReceivedException("Cannot parse max value from message.");
                }
            }
        }
    }
}
