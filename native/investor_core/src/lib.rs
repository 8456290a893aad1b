//! investor_core: the rules Weldefen's apps share, called from C# through the uniffi bindings in
//! src/uniffi/investor_core.
//!
//! The exports are the uniffi 0.30 scaffolding ABI (contract version 30) written out by hand:
//! crates.io is out of the build's reach, so uniffi itself can't generate them. The bindings check
//! the contract version and one checksum per function when they load, so those values are the
//! ones the bindings were generated with, returned as they are.
//!
//! Ownership, as the bindings' comments lay it down: every argument buffer is handed over with
//! the call and freed here; every returned buffer belongs to the caller until it goes back
//! through `ffi_investor_core_rustbuffer_free`. No buffer handed out has a null data pointer, not
//! even an empty one, because the C# side reads every buffer through an UnmanagedMemoryStream.
//! A failure (unreadable arguments, a status.json that doesn't parse, a panic) comes back as call
//! status 2 with the UTF-8 message in `error_buf`; the returned value is then an empty buffer the
//! caller must not read.

mod json;

use json::Json;
use std::mem::ManuallyDrop;
use std::panic::{self, AssertUnwindSafe};

// ----------------------------------------------------------------------------------------------
// The ABI
// ----------------------------------------------------------------------------------------------

/// uniffi's byte buffer: a Vec<u8> taken apart, so it is freed by rebuilding the Vec.
#[repr(C)]
pub struct RustBuffer {
    capacity: u64,
    len: u64,
    data: *mut u8,
}

#[repr(C)]
pub struct RustCallStatus {
    code: i8,
    error_buf: RustBuffer,
}

impl RustBuffer {
    fn from_vec(bytes: Vec<u8>) -> RustBuffer {
        // A Vec never holds a null pointer, even with no capacity, so neither does the buffer.
        let mut bytes = ManuallyDrop::new(bytes);
        RustBuffer { capacity: bytes.capacity() as u64, len: bytes.len() as u64, data: bytes.as_mut_ptr() }
    }

    /// Takes the buffer back as the Vec it was made from; it must have come from `from_vec`
    /// (directly or through rustbuffer_alloc).
    unsafe fn into_vec(self) -> Vec<u8> {
        if self.data.is_null() {
            return Vec::new();
        }
        Vec::from_raw_parts(self.data, self.len as usize, self.capacity as usize)
    }
}

/// What a failed call returns in place of its result: an empty buffer (an i8 result is 0).
impl Default for RustBuffer {
    fn default() -> Self {
        RustBuffer::from_vec(Vec::new())
    }
}

/// Runs one call, turning an error or a panic into call status 2 with its message.
fn call<T: Default>(status: &mut RustCallStatus, body: impl FnOnce() -> Result<T, String>) -> T {
    let message = match panic::catch_unwind(AssertUnwindSafe(body)) {
        Ok(Ok(value)) => return value,
        Ok(Err(message)) => message,
        Err(panic) => match panic.downcast::<String>() {
            Ok(message) => *message,
            Err(panic) => panic.downcast::<&str>().map(|m| m.to_string()).unwrap_or_else(|_| "investor_core panicked".into()),
        },
    };
    status.code = 2;
    status.error_buf = RustBuffer::from_vec(message.into_bytes());
    T::default()
}

/// A top-level string argument: the whole buffer is its UTF-8, with no length prefix.
fn string_arg(bytes: Vec<u8>) -> Result<String, String> {
    String::from_utf8(bytes).map_err(|_| "a string argument is not UTF-8".to_string())
}

/// An optional string argument: a marker byte (0 is none), then a 4-byte length and the UTF-8.
fn optional_string_arg(bytes: Vec<u8>) -> Result<Option<String>, String> {
    let bad = || "an optional string argument is malformed".to_string();
    match bytes.first() {
        None => Err(bad()),
        Some(0) => Ok(None),
        Some(_) => {
            let length = bytes.get(1..5).ok_or_else(bad)?;
            let length = i32::from_be_bytes([length[0], length[1], length[2], length[3]]);
            let text = usize::try_from(length).ok().and_then(|n| bytes.get(5..5 + n)).ok_or_else(bad)?;
            String::from_utf8(text.to_vec()).map(Some).map_err(|_| bad())
        }
    }
}

/// The nested wire form: big-endian integers, strings as a 4-byte length and their UTF-8,
/// options as a marker byte, enums as a 1-based 4-byte tag and then the variant's fields.
struct Writer(Vec<u8>);

impl Writer {
    fn int(&mut self, value: i32) {
        self.0.extend_from_slice(&value.to_be_bytes());
    }

    fn count(&mut self, count: usize) {
        self.int(count as i32);
    }

    fn string(&mut self, value: &str) {
        self.count(value.len());
        self.0.extend_from_slice(value.as_bytes());
    }

    /// A marker byte (0 is none), then the value as `write` puts it.
    fn option<T>(&mut self, value: Option<T>, write: impl FnOnce(&mut Self, T)) {
        match value {
            None => self.0.push(0),
            Some(value) => {
                self.0.push(1);
                write(self, value);
            }
        }
    }

    fn optional_string(&mut self, value: &Option<String>) {
        self.option(value.as_deref(), Writer::string);
    }

    fn done(self) -> RustBuffer {
        RustBuffer::from_vec(self.0)
    }
}

fn optional_string_buffer(value: Option<String>) -> RustBuffer {
    let mut out = Writer(Vec::new());
    out.optional_string(&value);
    out.done()
}

fn ask_event_buffer(event: Option<AskEvent>) -> RustBuffer {
    let mut out = Writer(Vec::new());
    out.option(event, |out, event| match event {
        AskEvent::TextDelta(text) => {
            out.int(1);
            out.string(&text);
        }
        AskEvent::Sources(sources) => {
            out.int(2);
            out.count(sources.len());
            for source in sources {
                out.string(&source.title);
                out.optional_string(&source.source_url);
                out.optional_string(&source.internal_doc_id);
            }
        }
        AskEvent::LowConfidence(reason) => {
            out.int(3);
            out.optional_string(&reason);
        }
        AskEvent::Conversation(id) => {
            out.int(4);
            out.string(&id);
        }
        AskEvent::Finish => out.int(5),
        AskEvent::Failure(message) => {
            out.int(6);
            out.optional_string(&message);
        }
        AskEvent::Unreadable => out.int(7),
    });
    out.done()
}

fn answer_parts_buffer(parts: Vec<AnswerPart>) -> RustBuffer {
    let mut out = Writer(Vec::new());
    out.count(parts.len());
    for part in parts {
        match part {
            AnswerPart::Text(text) => {
                out.int(1);
                out.string(&text);
            }
            AnswerPart::Cite(refs) => {
                out.int(2);
                out.count(refs.len());
                for number in refs {
                    out.0.extend_from_slice(&number.to_be_bytes());
                }
            }
            AnswerPart::Market(subject) => {
                out.int(3);
                out.optional_string(&subject);
            }
        }
    }
    out.done()
}

fn update_offer_buffer(offer: Option<UpdateOffer>) -> RustBuffer {
    let mut out = Writer(Vec::new());
    out.option(offer, |out, offer| {
        out.string(&offer.version);
        out.string(&offer.url);
        out.0.push(offer.required as u8);
        out.optional_string(&offer.notes);
    });
    out.done()
}

// ----------------------------------------------------------------------------------------------
// Exports
// ----------------------------------------------------------------------------------------------

#[no_mangle]
pub extern "C" fn ffi_investor_core_uniffi_contract_version() -> u32 {
    30
}

#[no_mangle]
pub extern "C" fn uniffi_investor_core_checksum_func_parse_ask_data() -> u16 {
    40331
}

#[no_mangle]
pub extern "C" fn uniffi_investor_core_checksum_func_parse_ask_frame() -> u16 {
    43936
}

#[no_mangle]
pub extern "C" fn uniffi_investor_core_checksum_func_answer_parts() -> u16 {
    38470
}

#[no_mangle]
pub extern "C" fn uniffi_investor_core_checksum_func_category_label() -> u16 {
    43243
}

#[no_mangle]
pub extern "C" fn uniffi_investor_core_checksum_func_is_report_filing() -> u16 {
    34150
}

#[no_mangle]
pub extern "C" fn uniffi_investor_core_checksum_func_ends_session() -> u16 {
    15059
}

#[no_mangle]
pub extern "C" fn uniffi_investor_core_checksum_func_needs_refresh() -> u16 {
    48838
}

#[no_mangle]
pub extern "C" fn uniffi_investor_core_checksum_func_rotated_refresh_token() -> u16 {
    48215
}

#[no_mangle]
pub extern "C" fn uniffi_investor_core_checksum_func_announcement_short_link() -> u16 {
    1647
}

#[no_mangle]
pub extern "C" fn uniffi_investor_core_checksum_func_update_offer() -> u16 {
    7041
}

/// A zeroed buffer of `size` bytes whose len is already `size`: the C# string Lower fills it
/// without setting len.
#[no_mangle]
pub extern "C" fn ffi_investor_core_rustbuffer_alloc(size: u64, status: &mut RustCallStatus) -> RustBuffer {
    call(status, || {
        let size = usize::try_from(size).map_err(|_| "buffer size out of range".to_string())?;
        Ok(RustBuffer::from_vec(vec![0; size]))
    })
}

#[no_mangle]
pub unsafe extern "C" fn ffi_investor_core_rustbuffer_free(buf: RustBuffer, _status: &mut RustCallStatus) {
    drop(buf.into_vec());
}

#[no_mangle]
pub unsafe extern "C" fn uniffi_investor_core_fn_func_parse_ask_data(data: RustBuffer, status: &mut RustCallStatus) -> RustBuffer {
    let data = data.into_vec();
    call(status, || Ok(ask_event_buffer(parse_ask_data(&string_arg(data)?))))
}

#[no_mangle]
pub unsafe extern "C" fn uniffi_investor_core_fn_func_parse_ask_frame(frame: RustBuffer, status: &mut RustCallStatus) -> RustBuffer {
    let frame = frame.into_vec();
    call(status, || Ok(ask_event_buffer(parse_ask_frame(&string_arg(frame)?))))
}

#[no_mangle]
pub unsafe extern "C" fn uniffi_investor_core_fn_func_answer_parts(text: RustBuffer, status: &mut RustCallStatus) -> RustBuffer {
    let text = text.into_vec();
    call(status, || Ok(answer_parts_buffer(answer_parts(&string_arg(text)?))))
}

#[no_mangle]
pub unsafe extern "C" fn uniffi_investor_core_fn_func_category_label(raw: RustBuffer, status: &mut RustCallStatus) -> RustBuffer {
    let raw = raw.into_vec();
    call(status, || Ok(optional_string_buffer(category_label(optional_string_arg(raw)?.as_deref()))))
}

#[no_mangle]
pub unsafe extern "C" fn uniffi_investor_core_fn_func_is_report_filing(
    title: RustBuffer,
    kind: RustBuffer,
    category: RustBuffer,
    status: &mut RustCallStatus,
) -> i8 {
    let (title, kind, category) = (title.into_vec(), kind.into_vec(), category.into_vec());
    call(status, || {
        let (kind, category) = (optional_string_arg(kind)?, optional_string_arg(category)?);
        Ok(is_report_filing(&string_arg(title)?, kind.as_deref(), category.as_deref()) as i8)
    })
}

#[no_mangle]
pub unsafe extern "C" fn uniffi_investor_core_fn_func_ends_session(status_code: i32, code: RustBuffer, status: &mut RustCallStatus) -> i8 {
    let code = code.into_vec();
    call(status, || Ok(ends_session(status_code, optional_string_arg(code)?.as_deref()) as i8))
}

#[no_mangle]
pub extern "C" fn uniffi_investor_core_fn_func_needs_refresh(expires_at_ms: i64, now_ms: i64, status: &mut RustCallStatus) -> i8 {
    call(status, || Ok(needs_refresh(expires_at_ms, now_ms) as i8))
}

#[no_mangle]
pub unsafe extern "C" fn uniffi_investor_core_fn_func_rotated_refresh_token(
    stored: RustBuffer,
    response: RustBuffer,
    status: &mut RustCallStatus,
) -> RustBuffer {
    let (stored, response) = (stored.into_vec(), response.into_vec());
    call(status, || {
        let token = rotated_refresh_token(string_arg(stored)?, optional_string_arg(response)?);
        Ok(RustBuffer::from_vec(token.into_bytes()))
    })
}

#[no_mangle]
pub unsafe extern "C" fn uniffi_investor_core_fn_func_announcement_short_link(
    exchange: RustBuffer,
    ticker: RustBuffer,
    document_url: RustBuffer,
    status: &mut RustCallStatus,
) -> RustBuffer {
    let (exchange, ticker, document_url) = (exchange.into_vec(), ticker.into_vec(), document_url.into_vec());
    call(status, || {
        let (exchange, ticker) = (optional_string_arg(exchange)?, optional_string_arg(ticker)?);
        let document_url = optional_string_arg(document_url)?;
        Ok(optional_string_buffer(announcement_short_link(exchange.as_deref(), ticker.as_deref(), document_url.as_deref())))
    })
}

#[no_mangle]
pub unsafe extern "C" fn uniffi_investor_core_fn_func_update_offer(
    status_json: RustBuffer,
    platform: RustBuffer,
    current_version: RustBuffer,
    status: &mut RustCallStatus,
) -> RustBuffer {
    let (status_json, platform, current_version) = (status_json.into_vec(), platform.into_vec(), current_version.into_vec());
    call(status, || {
        let offer = update_offer(&string_arg(status_json)?, &string_arg(platform)?, &string_arg(current_version)?)?;
        Ok(update_offer_buffer(offer))
    })
}

// ----------------------------------------------------------------------------------------------
// The rules
// ----------------------------------------------------------------------------------------------

pub enum AskEvent {
    TextDelta(String),
    Sources(Vec<AskSource>),
    LowConfidence(Option<String>),
    Conversation(String),
    Finish,
    Failure(Option<String>),
    Unreadable,
}

pub struct AskSource {
    title: String,
    source_url: Option<String>,
    internal_doc_id: Option<String>,
}

/// The payload of one `data:` frame of the Ask stream (POST ask-ai/stream): one JSON object
/// whose `type` names the event, because the SSE `event:` line never reaches the core.
///
/// | type             | fields                                                     | event           |
/// |------------------|------------------------------------------------------------|-----------------|
/// | `text-delta`     | `text`: string                                             | TextDelta       |
/// | `sources`        | `sources`: array of `{title?, sourceUrl?, internalDocId?}` | Sources         |
/// | `low-confidence` | `reason`?: string                                          | LowConfidence   |
/// | `conversation`   | `id`: string (sent before `finish`)                        | Conversation    |
/// | `finish`         |                                                            | Finish          |
/// | `failure`        | `message`?: string                                         | Failure         |
///
/// A blank payload (a keep-alive) and an object of a type this table doesn't name carry nothing
/// the app shows: None. A payload that isn't a JSON object with a string `type`, or a known type
/// whose fields are missing or of the wrong kind, is Unreadable. A source's fields may each be
/// null, like the API's citation fields; a missing title reads as "" so the source keeps its
/// place in the 1-based numbering the answer's citations use.
pub fn parse_ask_data(data: &str) -> Option<AskEvent> {
    if data.trim().is_empty() {
        return None;
    }
    let frame = match json::parse(data) {
        Ok(frame @ Json::Object(_)) => frame,
        _ => return Some(AskEvent::Unreadable),
    };
    match frame.get("type").and_then(Json::as_str) {
        Some(kind) => ask_event(kind, &frame).unwrap_or(Some(AskEvent::Unreadable)),
        None => Some(AskEvent::Unreadable),
    }
}

/// Ok(None) for a type the app doesn't show; Err for a known type with unreadable fields.
fn ask_event(kind: &str, frame: &Json) -> Result<Option<AskEvent>, ()> {
    let text = |key: &str| frame.get(key).and_then(Json::as_str).map(str::to_string).ok_or(());
    Ok(Some(match kind {
        "text-delta" => AskEvent::TextDelta(text("text")?),
        "sources" => match frame.get("sources") {
            Some(Json::Array(items)) => AskEvent::Sources(items.iter().map(ask_source).collect::<Result<_, _>>()?),
            _ => return Err(()),
        },
        "low-confidence" => AskEvent::LowConfidence(optional_text(frame, "reason")?),
        "conversation" => AskEvent::Conversation(text("id")?),
        "finish" => AskEvent::Finish,
        "failure" => AskEvent::Failure(optional_text(frame, "message")?),
        _ => return Ok(None),
    }))
}

fn ask_source(item: &Json) -> Result<AskSource, ()> {
    if !matches!(item, Json::Object(_)) {
        return Err(());
    }
    Ok(AskSource {
        title: optional_text(item, "title")?.unwrap_or_default(),
        source_url: optional_text(item, "sourceUrl")?,
        internal_doc_id: optional_text(item, "internalDocId")?,
    })
}

/// A member that may be missing or null, but is a string when present.
fn optional_text(object: &Json, key: &str) -> Result<Option<String>, ()> {
    match object.get(key) {
        None | Some(Json::Null) => Ok(None),
        Some(Json::String(text)) => Ok(Some(text.clone())),
        Some(_) => Err(()),
    }
}

/// One whole SSE frame, read the way AskStream.Stream reads the stream: lines that start
/// "data: " give their text after those six characters, joined with "\n"; every other line
/// ("event:", "id:", ":" comments, "data:" with no space) is ignored. A frame with no data line
/// is None; otherwise the joined data is read by `parse_ask_data`.
pub fn parse_ask_frame(frame: &str) -> Option<AskEvent> {
    let data: Vec<&str> = frame
        .split('\n')
        .map(|line| line.strip_suffix('\r').unwrap_or(line))
        .filter_map(|line| line.strip_prefix("data: "))
        .collect();
    if data.is_empty() {
        return None;
    }
    parse_ask_data(&data.join("\n"))
}

pub enum AnswerPart {
    Text(String),
    Cite(Vec<u32>),
    Market(Option<String>),
}

/// One line of an Ask answer, split into prose, citations and market-data markers.
///
/// - `[n]` cites source n (1-based); `[2, 12]` cites several, and markers that touch, as in
///   `[2][12]`, merge into one Cite, so they render as one tucked-together group.
/// - `[market]` marks market data, `[market: BHP]` market data about a subject.
/// - Everything else is Text, exactly as written: `**bold**` is left for the app to style, and a
///   space before a citation stays for the app to trim.
///
/// A bracket that isn't one of these shapes (`[see note]`, `[1`) is prose.
pub fn answer_parts(text: &str) -> Vec<AnswerPart> {
    let mut parts = Vec::new();
    let mut prose = String::new();
    let mut rest = text;
    while let Some(c) = rest.chars().next() {
        if c == '[' {
            if let Some((refs, length)) = citation(rest) {
                if !prose.is_empty() {
                    parts.push(AnswerPart::Text(std::mem::take(&mut prose)));
                }
                match parts.last_mut() {
                    Some(AnswerPart::Cite(previous)) => previous.extend(refs),
                    _ => parts.push(AnswerPart::Cite(refs)),
                }
                rest = &rest[length..];
                continue;
            }
            if let Some((subject, length)) = market(rest) {
                if !prose.is_empty() {
                    parts.push(AnswerPart::Text(std::mem::take(&mut prose)));
                }
                parts.push(AnswerPart::Market(subject));
                rest = &rest[length..];
                continue;
            }
        }
        prose.push(c);
        rest = &rest[c.len_utf8()..];
    }
    if !prose.is_empty() {
        parts.push(AnswerPart::Text(prose));
    }
    parts
}

/// `[n]` or `[n, m, ...]` at the start of `text`: the numbers and the marker's byte length.
fn citation(text: &str) -> Option<(Vec<u32>, usize)> {
    let end = text.find(']')?;
    let refs = text[1..end]
        .split(',')
        .map(|n| {
            let n = n.trim();
            if !n.is_empty() && n.bytes().all(|b| b.is_ascii_digit()) {
                n.parse().ok()
            } else {
                None
            }
        })
        .collect::<Option<Vec<u32>>>()?;
    Some((refs, end + 1))
}

/// `[market]` or `[market: subject]` at the start of `text`: the subject (None when blank) and
/// the marker's byte length.
fn market(text: &str) -> Option<(Option<String>, usize)> {
    let end = text.find(']')?;
    let inner = text[1..end].strip_prefix("market")?;
    let subject = if inner.is_empty() { "" } else { inner.strip_prefix(':')?.trim() };
    Some(((!subject.is_empty()).then(|| subject.to_string()), end + 1))
}

/// The five-digit ASX category codes in `raw`, which may list several with commas.
fn category_codes(raw: &str) -> impl Iterator<Item = &str> {
    raw.split(',').map(str::trim).filter(|code| code.len() == 5 && code.bytes().all(|b| b.is_ascii_digit()))
}

/// The name of an ASX category group, from the first two digits of its five-digit code. 02, 06,
/// 08 and 15 read as FilingCategory.IsNotice describes them (02 substantial holders, where
/// directors' interests live too; 06 rights and options; 08 trading halts and suspensions; 15
/// employee option schemes); the rest are ASX's announcement groups.
fn category_group(code: &str) -> Option<&'static str> {
    Some(match &code[..2] {
        "01" => "Takeover announcement",
        "02" => "Security holder details",
        "03" => "Periodic report",
        "04" => "Quarterly activities report",
        "05" => "Quarterly cash flow report",
        "06" => "Rights & options",
        "07" => "Asset acquisition & disposal",
        "08" => "Trading halt & suspension",
        "09" => "Stock exchange announcement",
        "10" => "Dividend announcement",
        "11" => "Progress report",
        "12" => "Company administration",
        "13" => "Notice of call",
        "14" => "Other",
        "15" => "Employee option scheme",
        "16" => "Letter to shareholders",
        "17" => "ASX query",
        "18" => "Structured products",
        "19" => "Commitments test entity quarterly report",
        _ => return None,
    })
}

/// The category's name: the group name of each five-digit code in the raw category (spaces
/// around codes ignored, anything else skipped), each name once, in order, joined with ", ".
/// None for no category or no code of a known group, so the app shows no label.
pub fn category_label(raw: Option<&str>) -> Option<String> {
    let mut labels: Vec<&str> = Vec::new();
    for label in category_codes(raw?).filter_map(category_group) {
        if !labels.contains(&label) {
            labels.push(label);
        }
    }
    (!labels.is_empty()).then(|| labels.join(", "))
}

/// Report vs notice. A notice, by the same rule as FilingCategory.IsNotice (a code of group 02,
/// 06, 08 or 15, or a title naming a notice, an Appendix 3 or 2A, a cleansing notice or a change
/// of director), is never a report. Otherwise a filing is a report when a code's group is a
/// report (its name says so: periodic, quarterly activities, quarterly cash flow, progress,
/// commitments test entity quarterly), or when its title or type says "report".
pub fn is_report_filing(title: &str, kind: Option<&str>, category: Option<&str>) -> bool {
    let title = title.to_lowercase();
    let category = category.unwrap_or("");
    let notice = category_codes(category).any(|code| matches!(&code[..2], "02" | "06" | "08" | "15"))
        || ["notice", "appendix 3", "appendix 2a", "cleansing", "change of director"].iter().any(|p| title.contains(p));
    if notice {
        return false;
    }
    category_codes(category).filter_map(category_group).any(|group| group.ends_with("report"))
        || title.contains("report")
        || kind.map_or(false, |kind| kind.to_lowercase().contains("report"))
}

/// Whether a refused token refresh ends the session: only the two refusals the contract gives
/// that meaning. HTTP 401 (the refresh token is unknown, expired, revoked or already spent),
/// whatever its code; and OAuth 2.0's refusal of a refresh token, 400 with error `invalid_grant`
/// (ApiException reads `code`, falling back to the body's `error`). Any other status or code,
/// 5xx included, leaves the session standing.
pub fn ends_session(status: i32, code: Option<&str>) -> bool {
    status == 401 || (status == 400 && code == Some("invalid_grant"))
}

/// How long before expiry the access token is refreshed: one minute, so a token never expires
/// between the check and the server reading it.
pub const REFRESH_MARGIN_MS: i64 = 60_000;

/// True once `now_ms` is within REFRESH_MARGIN_MS of `expires_at_ms` (both Unix milliseconds), or
/// past it.
pub fn needs_refresh(expires_at_ms: i64, now_ms: i64) -> bool {
    now_ms >= expires_at_ms.saturating_sub(REFRESH_MARGIN_MS)
}

/// The refresh token to keep after a refresh: the rotated one the response carries, or the
/// stored one when the response has none (missing, empty or only spaces, which could never be
/// sent back).
pub fn rotated_refresh_token(stored: String, response: Option<String>) -> String {
    match response {
        Some(token) if !token.trim().is_empty() => token,
        _ => stored,
    }
}

/// The short-link origin, the same one ShareLinks gives every other link.
const LINK_HOST: &str = "https://links.example";

/// The short link of an announcement (ADR-0062): `https://links.example/{exchange}/{ticker}/{id}`,
/// exchange and ticker in lower case, and `id` the document's file name without its extension
/// (ASX names each announcement PDF by its own id, as in `.../asxpdf/20240213/pdf/064dlc6bfm.pdf`),
/// every part percent-escaped like Uri.EscapeDataString. None, so the app falls back to the
/// announcement's page, when any input is missing or blank, or the document URL isn't an absolute
/// http(s) URL whose path ends in a file name.
pub fn announcement_short_link(exchange: Option<&str>, ticker: Option<&str>, document_url: Option<&str>) -> Option<String> {
    let exchange = exchange.map(str::trim).filter(|s| !s.is_empty())?.to_lowercase();
    let ticker = ticker.map(str::trim).filter(|s| !s.is_empty())?.to_lowercase();
    let url = document_url?.trim();
    let scheme_end = url.find("://")?;
    if !["http", "https"].contains(&url[..scheme_end].to_ascii_lowercase().as_str()) {
        return None;
    }
    let rest = &url[scheme_end + 3..];
    let rest = &rest[..rest.find(|c| c == '?' || c == '#').unwrap_or(rest.len())];
    let path = &rest[rest.find('/')?..];
    let file = &path[path.rfind('/')? + 1..];
    let id = match file.rfind('.') {
        Some(dot) if dot > 0 => &file[..dot],
        _ => file,
    };
    if id.is_empty() {
        return None;
    }
    Some(format!("{}/{}/{}/{}", LINK_HOST, escape(&exchange), escape(&ticker), escape(id)))
}

/// Percent-escapes everything but RFC 3986's unreserved characters.
fn escape(text: &str) -> String {
    let mut out = String::new();
    for byte in text.bytes() {
        if byte.is_ascii_alphanumeric() || b"-._~".contains(&byte) {
            out.push(byte as char);
        } else {
            out.push_str(&format!("%{:02X}", byte));
        }
    }
    out
}

pub struct UpdateOffer {
    version: String,
    url: String,
    required: bool,
    notes: Option<String>,
}

/// The update to offer, from the status document (https://investors.example/status.json): an
/// object with one entry per platform.
///
/// ```json
/// { "windows": { "version": "1.4.0", "url": "https://…", "minimumVersion": "1.2.0", "notes": "…" } }
/// ```
///
/// `version` and `url` are required; `minimumVersion` and `notes` may be missing or null. A
/// platform with no entry (or a null one) gets no offer, and so does a current version that is
/// already at or past `version`. The offer is required when the current version is below
/// `minimumVersion`. Versions compare numerically part by part ("1.10" is after "1.9"; missing
/// parts count as 0, so the app's "0" is before everything). `version` comes back as written, so
/// the app can compare it with the one the user put off.
///
/// A document that isn't this shape (bad JSON, a field of the wrong kind, a version that isn't
/// dotted numbers) is an error, which reaches the app through the call status.
pub fn update_offer(status_json: &str, platform: &str, current_version: &str) -> Result<Option<UpdateOffer>, String> {
    let status = json::parse(status_json)?;
    if !matches!(status, Json::Object(_)) {
        return Err("status.json is not an object".into());
    }
    let entry = match status.get(platform) {
        None | Some(Json::Null) => return Ok(None),
        Some(entry @ Json::Object(_)) => entry,
        Some(_) => return Err(format!("status.json: \"{}\" is not an object", platform)),
    };
    let field = |key: &str| optional_text(entry, key).map_err(|_| format!("status.json: \"{}\" is not a string", key));
    let version = field("version")?.ok_or("status.json: \"version\" is missing")?;
    let url = field("url")?.ok_or("status.json: \"url\" is missing")?;
    let current = version_parts(current_version)?;
    if version_parts(&version)? <= current {
        return Ok(None);
    }
    let required = match field("minimumVersion")? {
        Some(minimum) => current < version_parts(&minimum)?,
        None => false,
    };
    Ok(Some(UpdateOffer { version, url, required, notes: field("notes")? }))
}

/// "1.2.3" as [1, 2, 3], trailing zeros dropped so that "1.2" and "1.2.0" compare equal.
fn version_parts(version: &str) -> Result<Vec<u64>, String> {
    let mut parts = version
        .trim()
        .split('.')
        .map(|part| part.parse::<u64>().map_err(|_| format!("\"{}\" is not a version", version)))
        .collect::<Result<Vec<_>, _>>()?;
    while parts.last() == Some(&0) {
        parts.pop();
    }
    Ok(parts)
}
