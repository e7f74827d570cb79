-- Trans database: the SMS jobs and the view the gateway reads the waiting ones from.
create table notification_log (
    id int primary key,
    mobile nvarchar(20),
    message nvarchar(1000),
    processed bit default 0
)
GO
create view sms_notifications as
select id, mobile, message from notification_log where processed = 0
GO
